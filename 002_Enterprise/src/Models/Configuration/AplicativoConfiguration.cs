/*
 * Maps Aplicativo to table Aplicativo, binding Chave, LimiteDeSessoes, Licenciado, Validade,
 * Dominio and OidCliente to columns of the same names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class AplicativoConfiguration : IEntityTypeConfiguration<Aplicativo>
    {
        public void Configure(EntityTypeBuilder<Aplicativo> builder)
        {
            // No HasKey call here, so the primary key must come from EF Core conventions or
            // configuration elsewhere.
            builder.ToTable("Aplicativo");
            builder.Property(p => p.Chave).HasColumnName("Chave");
            builder.Property(p => p.LimiteDeSessoes).HasColumnName("LimiteDeSessoes");
            builder.Property(p => p.Licenciado).HasColumnName("Licenciado");
            builder.Property(p => p.Validade).HasColumnName("Validade");
            builder.Property(p => p.Dominio).HasColumnName("Dominio");
            builder.Property(p => p.OidCliente).HasColumnName("OidCliente");
        }
    }
}
