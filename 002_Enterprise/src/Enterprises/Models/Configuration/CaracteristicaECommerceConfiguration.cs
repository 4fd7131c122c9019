/*
 * Maps platform-specific e-commerce characteristics to CARACTERISTICA_ECOMMERCE and links each one
 * to a catalog characteristic, the entity mapped by CaracteristicaECommerceCatalogoConfiguration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CaracteristicaECommerceConfiguration : IEntityTypeConfiguration<CaracteristicaECommerce>
    {
        public void Configure(EntityTypeBuilder<CaracteristicaECommerce> builder)
        {
            builder.ToTable("CARACTERISTICA_ECOMMERCE")
                .HasKey(d => d.Id);
            builder.Property(d => d.Id).HasColumnName("ID");
            builder.Property(d => d.Codigo).HasColumnName("CODIGO");
            builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
            // RPLATAFORMA is mapped only as a plain column; no navigation to a platform is
            // configured here.
            builder.Property(d => d.PlataformaECommerceOid).HasColumnName("RPLATAFORMA");
            builder.Property(d => d.CaracteristicaCatalogoId).HasColumnName("IdCaracteristicaCatalogo");

            // IdCaracteristicaCatalogo is the foreign key, and WithMany() gives the catalog side
            // no collection back to these rows.
            builder.HasOne(d => d.CaracteristicaCatologo)
                .WithMany()
                .HasForeignKey(d => d.CaracteristicaCatalogoId);
        }
    }
}
