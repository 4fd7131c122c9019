/*
 * Maps the ItemPedidoEmpenho entity onto the ItemCliEmpenho table, renaming each property to its
 * column and setting key, numeric precision and string storage. EF Core runs Configure once while
 * building the model, so these rules apply to every query and save.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ItemPedidoEmpenhoConfiguration : IEntityTypeConfiguration<ItemPedidoEmpenho>
    {
        public void Configure(EntityTypeBuilder<ItemPedidoEmpenho> builder)
        {
            // The key is the pair of order number and item number, so one order holds many rows
            // but each item number only once.
            builder
                .ToTable("ItemCliEmpenho")
                .HasKey(e => new { e.NumeroPedido, e.NumeroItem });

            builder
                .Property(e => e.NumeroPedido)
                .HasColumnName("NumPed");

            builder
                .Property(e => e.NumeroItem)
                .HasColumnName("Item");

            // True is written as 1, and false or null as 0. On reading only 1 gives true, so a
            // null flag comes back as false.
            builder
                .Property(e => e.CotacaoPerdida)
                .HasColumnName("CotacaoPerdida")
                .HasConversion(
                v => v.HasValue && v.Value ? 1 : 0,
                v => v == 1);

            builder
                .Property(e => e.OrdemImpressao)
                .HasColumnName("Ordem");

            builder
                .Property(e => e.PrecoUnitarioNotaFiscal)
                .HasColumnName("PrecoUnitNF")
                .HasPrecision(15, 2);

            builder
                .Property(e => e.QuantidadeNotaFiscal)
                .HasColumnName("QuantNF")
                .HasPrecision(9, 3);

            builder
                .Property(e => e.TextoTecnico)
                .HasColumnName("TextoTecnico");

            // A non-Unicode, fixed-length column of three characters rather than the default
            // variable-length Unicode string.
            builder
                .Property(e => e.UnidadeNotaFiscal)
                .HasColumnName("UnidadeNF")
                .IsUnicode(false)
                .HasMaxLength(3)
                .IsFixedLength();
        }
    }
}
