/*
 * Maps the Usuario entity to the USUARIO table. Only the password, stored as varchar, and the
 * validity start date are mapped here, and every other property follows EF Core conventions.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class UsuarioConfiguration : IEntityTypeConfiguration<Usuario>
    {
        public void Configure(EntityTypeBuilder<Usuario> builder)
        {
            builder.ToTable("USUARIO");

            builder.Property(u => u.Senha)
                .HasColumnName("SENHA")
                .HasColumnType("varchar");

            builder.Property(u => u.InicioValidade)
                .HasColumnName("INICIOVALIDADE");
        }
    }
}
