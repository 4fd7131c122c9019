/*
 * Maps RelacionaPedidoCompraOrcamento onto its table with a single-column key and renamed columns,
 * tying a purchase order number and item to a sale item and quantity; no relationships are
 * declared here.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{
    public class RelacionaPedidoCompraOrcamentoConfiguration: IEntityTypeConfiguration<RelacionaPedidoCompraOrcamento>
    {
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<RelacionaPedidoCompraOrcamento> builder)
        {
            builder.ToTable("RelacionaPedidoCompraOrcamento")
              .HasKey(a => new { a.Id});
            builder.Property(a => a.Id).HasColumnName("Item");
            builder.Property(a => a.NumeroPedidoCompra).HasColumnName("NumPedCompra");
            builder.Property(a => a.ItemCompra).HasColumnName("ItemCompra");
            builder.Property(a => a.ItemVenda).HasColumnName("ItemVenda");
            // Precision 13 with scale 3 allows ten integer digits and three decimals, for example
            // 1234567890.123.
            builder.Property(a => a.Quantidade).HasColumnName("Quantidade").HasPrecision(13, 3);
            builder.Property(a => a.NumeroOrdemNota).HasColumnName("NumordNota");

        }
    }
}
