/*
 * Maps the LocalRoteiro entity onto table TABROTELOCAL for Entity Framework Core. It renames each
 * property to its legacy column and links the row to its route, city and neighbourhood category
 * through the same three columns that form its key.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class LocalRoteiroConfiguration : IEntityTypeConfiguration<LocalRoteiro>
    {
        public void Configure(EntityTypeBuilder<LocalRoteiro> builder)
        {
            // The key is composite, so one route can be listed for many places, but the same
            // route, city and category combination cannot repeat.
            builder.ToTable("TABROTELOCAL")
                .HasKey(d => new
                {
                    d.CodigoRoteiro,
                    d.CidadeOid,
                    d.CategoriaBairroOid
                });

            builder.Property(d => d.CodigoRoteiro).HasColumnName("CODROTE");
            builder.Property(d => d.CidadeOid).HasColumnName("RCIDADE");
            builder.Property(d => d.CategoriaBairroOid).HasColumnName("RBAIRRO");

            // Each key column is also a foreign key. WithMany() with no argument leaves the
            // principal entities without a collection pointing back to these rows.
            builder.HasOne(d => d.Roteiro).WithMany().HasForeignKey(d => d.CodigoRoteiro);
            builder.HasOne(d => d.Cidade).WithMany().HasForeignKey(d => d.CidadeOid);
            builder.HasOne(d => d.CategoriaBairro).WithMany().HasForeignKey(d => d.CategoriaBairroOid);
        }
    }
}
