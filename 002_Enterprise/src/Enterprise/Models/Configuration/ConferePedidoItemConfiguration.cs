/*
 * Maps ConferePedidoItem onto the table of the same name, with a five-part composite key and
 * explicit column names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ConferePedidoItemConfiguration : IEntityTypeConfiguration<ConferePedidoItem>
    {
        public void Configure(EntityTypeBuilder<ConferePedidoItem> builder)
        {
            // The key combines product, list, order, item and order number, so a product can
            // appear once for each combination of the other four values.
            builder.ToTable("ConferePedidoItem").HasKey(i => new { i.CodigoProduto, i.NumeroLista, i.NumeroOrdem, i.Item, i.NumeroPedido });
            builder.Property(i => i.CodigoProduto).HasColumnName("CODPRO").HasColumnType("varchar");
            builder.Property(i => i.NumeroLista).HasColumnName("NUMEROLISTA");
            // The checked quantity keeps three decimals, e.g. 12.345, with up to ten integer
            // digits.
            builder.Property(i => i.QuantidadeConferida).HasColumnName("QUANTCONFERIDA").HasPrecision(13, 3);
            builder.Property(i => i.NumeroPedido).HasColumnName("NUMPED");
            builder.Property(i => i.NumeroOrdem).HasColumnName("NUMORD");
            builder.Property(i => i.CodigoItemVolume).HasColumnName("RITEMVOLUME");
            builder.Property(i => i.Item).HasColumnName("ITEM").HasColumnType("varchar");
        }
    }
}
