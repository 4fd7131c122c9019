/*
 * Maps OrdemProducaoItemPedido to the ORDEMPRODUCAO_ITEMPEDIDO table for EF Core. Each row links a
 * production order id to an order and one of its items, with a quantity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class OrdemProducaoItemPedidoConfiguration : IEntityTypeConfiguration<OrdemProducaoItemPedido>
{
    public void Configure(EntityTypeBuilder<OrdemProducaoItemPedido> builder)
    {
        builder.ToTable("ORDEMPRODUCAO_ITEMPEDIDO").HasKey(x => x.Id);
        builder.Property(x => x.IdOrdemProducao).HasColumnName("IDOP");
        builder.Property(x => x.NumeroPedido).HasColumnName("Numped");
        builder.Property(x => x.IdItemPedido).HasColumnName("Itempedido");
        builder.Property(x => x.Quantidade).HasColumnName("Quantidade");
        // NumeroPedido and IdItemPedido are the foreign keys for Pedido and ItemPedido; WithMany()
        // without a navigation leaves neither principal with a collection of these rows.
        builder.HasOne(x => x.Pedido).WithMany().HasForeignKey(x => x.NumeroPedido);
        builder.HasOne(x => x.ItemPedido).WithMany().HasForeignKey(x => x.IdItemPedido);
    }
}
