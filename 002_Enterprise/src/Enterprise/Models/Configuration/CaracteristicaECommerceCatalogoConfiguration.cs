/*
 * Maps catalog-level e-commerce characteristics to CARACTERISTICA_ECOMMERCE_CATALOGO with an Id
 * key and two text columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CaracteristicaECommerceCatalogoConfiguration : IEntityTypeConfiguration<CaracteristicaECommerceCatalogo>
    {
        public void Configure(EntityTypeBuilder<CaracteristicaECommerceCatalogo> builder)
        {
            builder.ToTable("CARACTERISTICA_ECOMMERCE_CATALOGO")
                .HasKey(d => d.Id);
            builder.Property(d => d.Id).HasColumnName("ID");
            // Codigo and Nome are stored as non-Unicode varchar rather than the provider's default
            // string type.
            builder.Property(d => d.Codigo).HasColumnName("CODIGO").HasColumnType("varchar");
            builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
        }
    }
}
