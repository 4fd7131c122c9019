/*
 * Maps the ItemPedidoFornecedor entity onto the ITEMFORCAD table, renaming each property to its
 * column. It sets the key, varchar storage for code and text columns, and a precision for each
 * price, tax and quantity value. Prices carry five decimal places, while the tax total and
 * percentage columns carry two. The dates and the conversion factor keep the provider's default
 * types.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ItemPedidoFornecedorConfiguration : IEntityTypeConfiguration<ItemPedidoFornecedor>
    {
        public void Configure(EntityTypeBuilder<ItemPedidoFornecedor> builder)
        {
            // The key is order number plus product code, not item number. Each product can appear
            // in only one row per order, and a second row for the same pair clashes in the change
            // tracker.
            builder
                .ToTable("ITEMFORCAD")
                .HasKey(d => new { d.NumeroPedido, d.CodigoProduto });

            builder
                .Property(d => d.NumeroPedido)
                .HasColumnName("NumPed");

            builder
                .Property(d => d.CodigoProduto)
                .HasColumnName("CodPro")
                .HasColumnType("varchar");

            builder
                .Property(d => d.CodigoFilial)
                .HasColumnName("FILIAL")
                .HasColumnType("varchar");

            // Precision 13 with scale 3 allows ten whole digits and three decimals, for example
            // 1234567890.125. The received quantity below uses the same shape.
            builder
                .Property(d => d.Quantidade)
                .HasColumnName("Quant")
                .HasPrecision(13, 3);

            builder
                .Property(d => d.Unidade)
                .HasColumnName("Unid")
                .HasColumnType("varchar");

            builder
                .Property(d => d.FatorConversao)
                .HasColumnName("FaConv");

            // 18 digits with 5 after the point leave 13 whole digits, so 12.345678 is more precise
            // than the column can hold. The base, list, cost, final and discount prices share this
            // shape.
            builder
                .Property(d => d.Preco)
                .HasColumnName("Preco")
                .HasPrecision(18, 5);

            builder
                .Property(d => d.PrecoBase)
                .HasColumnName("PrecoBas")
                .HasPrecision(18, 5);

            builder
                .Property(d => d.PrecoLista)
                .HasColumnName("PrecoLista")
                .HasPrecision(18, 5);

            // The IPI value keeps two decimals, while the substitution and advance tax values
            // below keep five.
            builder
                .Property(d => d.ValorIPI)
                .HasColumnName("ValorIpi")
                .HasPrecision(15, 2);

            // 6 digits with scale 2 cap the rate at 9999.99. The substitution percentage uses the
            // same limits.
            builder
                .Property(d => d.AliquotaIPI)
                .HasColumnName("AliqIPI")
                .HasPrecision(6, 2);

            builder
                .Property(d => d.PrecoCusto)
                .HasColumnName("PrecoCusto")
                .HasPrecision(18, 5);

            builder
                .Property(d => d.PrecoUnitarioFinal)
                .HasColumnName("PrecoUnitFinal")
                .HasPrecision(18, 5);

            builder
                .Property(d => d.DigitoVerificador)
                .HasColumnName("DV")
                .HasColumnType("varchar");

            builder
                .Property(d => d.DescontoUnitario)
                .HasColumnName("DescUnit")
                .HasPrecision(18, 5);

            builder
                .Property(d => d.ValorSubstituicaoTributaria)
                .HasColumnName("ValSubsTri")
                .HasPrecision(15, 5);

            builder
                .Property(d => d.ValorTributacaoAntecipada)
                .HasColumnName("ValTribAntecipada")
                .HasPrecision(15, 5);

            builder
                .Property(d => d.PercentualSubstituicaoTributaria)
                .HasColumnName("PercSubstri")
                .HasPrecision(6, 2);

            // The item number is stored as text and is not part of the key.
            builder
                .Property(d => d.NumeroItem)
                .HasColumnName("Item")
                .HasColumnType("varchar");

            builder
                .Property(d => d.DataPrevisaoRecebimento)
                .HasColumnName("DtPrevRec");

            builder
                .Property(d => d.DataPedido)
                .HasColumnName("DtPedido");

            builder
                .Property(d => d.QuantidadeRecebida)
                .HasColumnName("QuantRec")
                .HasPrecision(13, 3);
        }
    }
}
