/*
 * Maps ValorCaracteristicaECommerce to the VALOR_CARACTERISTICA table for Entity Framework Core.
 * It is keyed on ID, with the characteristic reference in RCARACTERISTICAECOMMERCE and the value
 * in VALOR.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Configuração da classe <see cref="Models.ValorCaracteristicaECommerce"/>.
    /// </summary>
    public class ValorCaracteristicaECommerceConfiguration : IEntityTypeConfiguration<ValorCaracteristicaECommerce>
    {
        public void Configure(EntityTypeBuilder<ValorCaracteristicaECommerce> builder)
        {
            builder
                .ToTable("VALOR_CARACTERISTICA")
                .HasKey(d => d.Id);

            builder.Property(d => d.Id)
                .HasColumnName("ID");

            // Only the column name is set for this reference. No navigation or foreign-key
            // relationship is configured here.
            builder.Property(d => d.CaracteristicaECommerceId)
                .HasColumnName("RCARACTERISTICAECOMMERCE");

            builder.Property(d => d.Valor)
                .HasColumnName("VALOR");
        }
    }
}
