/*
 * Maps the UsuarioGrupo entity onto the UsuarioCad table and links a user, keyed by the Login
 * column, to the user group held in GrupoUsu.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class UsuarioGrupoConfiguration : IEntityTypeConfiguration<UsuarioGrupo>
    {
        public void Configure(EntityTypeBuilder<UsuarioGrupo> builder)
        {
            // Because UsuarioOid alone is the key, each login can hold only one group in this
            // mapping.
            builder.ToTable("UsuarioCad")
                .HasKey(a => a.UsuarioOid);

            builder.Property(a => a.UsuarioOid)
                .HasColumnName("Login");

            builder.Property(a => a.GrupoUsuario)
                .HasColumnName("GrupoUsu");
        }
    }
}
