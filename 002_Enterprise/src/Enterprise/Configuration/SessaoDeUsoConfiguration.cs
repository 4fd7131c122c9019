/*
 * Maps the usage-session entity to the SessaoDeUso table, keyed by Oid. It also declares the
 * one-to-many link from a usage session to its application sessions.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class SessaoDeUsoConfiguration : IEntityTypeConfiguration<SessaoDeUso>
    {
        public void Configure(EntityTypeBuilder<SessaoDeUso> builder)
        {
            builder.ToTable("SessaoDeUso").HasKey(a => a.Oid);

            builder.Property(a => a.Oid).HasColumnName("OID");
            builder.Property(a => a.Inicio).HasColumnName("Inicio");
            builder.Property(a => a.Termino).HasColumnName("Termino");
            builder.Property(a => a.Situacao).HasColumnName("Situacao");

            // This mirrors the HasOne/WithMany call in SessaoAplicativoConfiguration, and both
            // must name the same navigation pair.
            builder.HasMany(a => a.SessoesAplicativo)
                .WithOne(a => a.SessaoDeUso);

        }
    }
}
