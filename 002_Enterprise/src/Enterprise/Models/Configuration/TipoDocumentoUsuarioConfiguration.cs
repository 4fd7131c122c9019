/*
 * Maps TipoDocumentoUsuario onto UsuTipoDoc with a composite key of document type and user Oids,
 * so each pair can exist only once.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration;

public class TipoDocumentoUsuarioConfiguration : IEntityTypeConfiguration<TipoDocumentoUsuario>
{
    public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<TipoDocumentoUsuario> builder)
    {
        builder.ToTable("UsuTipoDoc")
         .HasKey(p => new { p.OidTipoDocumento, p.OidUsuario });

        builder.Property(p => p.OidTipoDocumento)
            .HasColumnName("OidTipoDoc");

        builder.Property(p => p.OidUsuario)
            .HasColumnName("OidUsuario");
    }
}
