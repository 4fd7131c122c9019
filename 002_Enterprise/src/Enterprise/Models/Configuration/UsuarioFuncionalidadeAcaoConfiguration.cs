/*
 * Stores per-user permissions in the web schema's UsuarioFuncionalidadeAcao table, with a
 * Permitido value for each combination of user, functionality and action.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class UsuarioFuncionalidadeAcaoConfiguration : IEntityTypeConfiguration<UsuarioFuncionalidadeAcao>
    {
        public void Configure(EntityTypeBuilder<UsuarioFuncionalidadeAcao> builder)
        {
            // The three-part key allows only one row per user, functionality and action, so
            // changing a permission means updating Permitido instead of inserting a second row.
            builder.ToTable("UsuarioFuncionalidadeAcao", "web")
                .HasKey(a =>new {a.CodigoUsuario,a.CodigoFuncionalidade,a.CodigoAcao });

            builder.Property(a => a.CodigoUsuario)
                .HasColumnName("CodigoUsuario");

            builder.Property(a => a.CodigoFuncionalidade)
                .HasColumnName("CodigoFuncionalidade");

            builder.Property(a => a.CodigoAcao)
                .HasColumnName("CodigoAcao");

            builder.Property(a => a.Permitido)
                .HasColumnName("Permitido");
        }
    }
}
