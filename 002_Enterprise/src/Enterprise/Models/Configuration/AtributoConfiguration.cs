/*
 * Maps attributes onto ATRIBUTO, keyed by name plus category so a name is unique only within one
 * category.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class AtributoConfiguration : IEntityTypeConfiguration<Atributo>
    {
        public void Configure(EntityTypeBuilder<Atributo> builder)
        {
            builder.ToTable("ATRIBUTO").HasKey(a => new { a.Nome, a.CategoriaOid });
            builder.Property(a => a.Nome).HasColumnName("NOME").HasColumnType("varchar");
            builder.Property(a => a.NomeExterno).HasColumnName("NOMEEXTERNO");
            builder.Property(a => a.CategoriaOid).HasColumnName("CID");
            builder.Property(a => a.OidCategoriaReferenciada).HasColumnName("CIDREFERENCIADO");

            builder.HasOne(e => e.Categoria).WithMany(i => i.Atributos).HasForeignKey(e => e.CategoriaOid);
            // A second link to the same category type uses CIDREFERENCIADO and has no inverse
            // collection, keeping it separate from the owning category's Atributos list.
            builder.HasOne(e => e.CategoriaReferenciada).WithMany().HasForeignKey(e => e.OidCategoriaReferenciada);

        }
    }
}
