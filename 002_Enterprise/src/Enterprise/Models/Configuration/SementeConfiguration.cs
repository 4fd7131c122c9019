/*
 * Maps Semente onto the SEMENTE table, storing a seed number and an occurrence for each
 * combination of type and group.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{
    public class SementeConfiguration: IEntityTypeConfiguration<Semente>
    {
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<Semente> builder)
        {
            // The composite key means at most one row per Tipo and OidGrupo pair.
            builder.ToTable("SEMENTE")
                .HasKey(e => new { e.Tipo, e.OidGrupo});

            builder.Property(e => e.Tipo).HasColumnName("TIPO");
            builder.Property(e => e.OidGrupo).HasColumnName("GRUPO");
            builder.Property(e => e.NumeroSemente).HasColumnName("SEMENTE");
            builder.Property(e => e.Ocorrencia).HasColumnName("OCORRENCIA");
        }
    }
}
