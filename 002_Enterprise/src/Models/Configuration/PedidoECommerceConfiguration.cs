/*
 * Maps PedidoECommerce to the Pedido_ECommerce table with NumeroPedido as primary key, and links
 * each order to one VendaRegistradaCaixa through that same value.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class PedidoECommerceConfiguration : IEntityTypeConfiguration<PedidoECommerce>
    {
        public void Configure(EntityTypeBuilder<PedidoECommerce> builder)
        {
            builder.ToTable("Pedido_ECommerce")
                .HasKey(p => p.NumeroPedido);

            builder.Property(p => p.NumeroPedido).HasColumnName("NumPed");
            builder.Property(p => p.NumeroPedidoECommerce).HasColumnName("NumPedECommerce");
            builder.Property(p => p.OidOrigemNumeroPedidoECommerce).HasColumnName("OidOrigemNumPedECommerce");
            builder.Property(p => p.DataPedido).HasColumnName("DtPedido");

            // NumPed is both primary key and foreign key. It must match a NumeroPedido on
            // VendaRegistradaCaixa, which HasPrincipalKey makes the referenced key there instead
            // of that entity's primary key.
            builder.HasOne(p => p.VendaRegistradaCaixa)
                .WithMany()
                .HasPrincipalKey(p => p.NumeroPedido)
                .HasForeignKey(p => p.NumeroPedido);
        }
    }
}
