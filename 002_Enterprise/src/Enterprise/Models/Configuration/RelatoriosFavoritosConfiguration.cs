/*
 * Maps RelatoriosFavoritos onto the Favorito table in the rel schema, recording which report code
 * a user has marked, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{
    public class RelatoriosFavoritosConfiguration: IEntityTypeConfiguration<RelatoriosFavoritos>
    {
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<RelatoriosFavoritos> builder)
        {
            builder.ToTable("Favorito", "rel")
                .HasKey(a => a.Id);

            // Stored as non-Unicode varchar of at most five characters and required, so a null or
            // longer code fails validation or the insert.
            builder.Property(a => a.CodigoRelatorio)
                .HasColumnName("CodigoRelatorio")
                .HasColumnType("varchar")
                .HasMaxLength(5)
                .IsRequired();

            builder.Property(a => a.OidUsuario).HasColumnName("OidUsuario").IsRequired();

            // When DataCriacao is left at its default, EF Core omits it from the INSERT and SQL
            // Server fills it with GETDATE().
            builder.Property(a => a.DataCriacao)
                .HasColumnName("CriadoEm")
                .HasDefaultValueSql("GETDATE()")
                .IsRequired();


        }
    }
}
