/*
 * Maps login tokens kept in the web schema's TokenUsuario table, one row per Codigo, linking each
 * token hash to a user code together with the client IP, an expiry and an application-session
 * value.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class TokenUsuarioConfiguration : IEntityTypeConfiguration<TokenUsuario>
    {
        public void Configure(EntityTypeBuilder<TokenUsuario> builder)
        {
            builder.ToTable("TokenUsuario", "web")
                .HasKey(a => a.Codigo);

            builder.Property(a => a.Codigo)
                .HasColumnName("Codigo");

            builder.Property(a => a.CodigoUsuario)
                .HasColumnName("CodigoUsuario")
                .IsRequired();

            // The hash is required and capped at 1024 characters, so EF Core treats a null hash as
            // invalid for this non-null column.
            builder.Property(a => a.Hash)
                .HasColumnName("Hash")
                .HasMaxLength(1024)
                .IsRequired();

            // The IP is stored as varchar limited to 100 characters and, unlike the hash, may be
            // null.
            builder.Property(a => a.Ip)
                .HasColumnName("Ip")
                .HasColumnType("varchar")
                .HasMaxLength(100);

            builder.Property(a => a.Expiracao)
                .HasColumnName("Expiracao");

            builder.Property(a => a.SessaoAplicativo)
                .HasColumnName("SessaoAplicativo");
        }
    }
}
