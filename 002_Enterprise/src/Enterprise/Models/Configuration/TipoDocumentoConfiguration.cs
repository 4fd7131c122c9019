/*
 * Maps TipoDocumento onto the TipoDeDocumento table; only three properties get explicit column
 * names, while the rest and the primary key are left to EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration;

public class TipoDocumentoConfiguration : IEntityTypeConfiguration<TipoDocumento>
{
    public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<TipoDocumento> builder)
    {
        builder.ToTable("TipoDeDocumento");

        builder.Property(t => t.OidFonteValor)
            .HasColumnName("RFONTEDOVALOR");

        builder.Property(t => t.OidTratamento)
            .HasColumnName("RTRATAMENTO");

         // CampoObrigatorio is forced to varchar with no converter, so the property's type must be
         // compatible with text.
         builder.Property(t => t.CampoObrigatorio)
            .HasColumnName("CAMPOOBRIGATORIO")
            .HasColumnType("varchar");
    }
}
