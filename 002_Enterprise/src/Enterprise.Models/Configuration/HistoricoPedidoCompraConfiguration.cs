/*
 * Maps HistoricoPedidoCompra to HISTORICOPEDCOMPRA, binding each property to a short upper-case
 * column and forcing the text columns to varchar.
 */
namespace Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class HistoricoPedidoCompraConfiguration : IEntityTypeConfiguration<HistoricoPedidoCompra>
{
    public void Configure(EntityTypeBuilder<HistoricoPedidoCompra> builder)
    {
        // Item is the key, not NumeroPedido, so several history rows can share one purchase order
        // number as long as each row has a different Item.
        builder.ToTable("HISTORICOPEDCOMPRA").HasKey(a => a.Item);
        builder.Property(a => a.Item).HasColumnName("ITEM");
        builder.Property(a => a.CodigoSenhaLiberacao).HasColumnName("CODSEN").HasColumnType("varchar");
        builder.Property(a => a.Data).HasColumnName("DATA");
        builder.Property(a => a.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
        builder.Property(a => a.Historico).HasColumnName("HISTORICO").HasColumnType("varchar");
        builder.Property(a => a.NumeroPedido).HasColumnName("NUMPED");
        builder.Property(a => a.OidUsuario).HasColumnName("USUARIO");
    }
}
