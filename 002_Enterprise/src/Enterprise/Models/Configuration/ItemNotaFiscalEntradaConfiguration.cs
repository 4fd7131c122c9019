/*
 * Maps the incoming invoice item entity to the "ItNFEntCad" table for EF Core, which calls
 * Configure while building the model when this configuration is applied. It sets column names,
 * fixed-width non-Unicode text columns, decimal precisions and defaults, two bool-to-decimal
 * conversions and three relationships. The product code column does double duty: it has a default
 * value and is also the foreign key to the product.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;


namespace Enterprise.Models.Configuration
{
    public class ItemNotaFiscalEntradaConfiguration : IEntityTypeConfiguration<ItemNotaFiscalEntrada>    
    {
        public void Configure(EntityTypeBuilder<ItemNotaFiscalEntrada> builder)
        {
            builder.ToTable("ItNFEntCad").HasKey(d => d.Id);
            // The key is generated by the database on insert, so new items should leave Id unset.
            builder.Property(d => d.Id).ValueGeneratedOnAdd();
            builder.Property(d => d.NumeroNota).HasColumnName("numnota").IsFixedLength().HasMaxLength(13).IsRequired().IsUnicode(false);
            // Inserts that leave Item unset store an empty string.
            builder.Property(d => d.Item).HasColumnName("Item").HasMaxLength(5).HasDefaultValue(string.Empty).IsUnicode(false);
            builder.Property(d => d.Serie).HasColumnName("serie").IsFixedLength().HasMaxLength(3).IsUnicode(false);
            // Inserts that leave CodigoProduto unset store a single space, and this same column is
            // the foreign key for Produto below.
            builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").IsFixedLength().HasMaxLength(5).HasDefaultValue(" ").IsUnicode(false);
            builder.Property(d => d.CodigoFilial).HasColumnName("FILIAL").IsFixedLength().HasMaxLength(2).IsRequired().IsUnicode(false);
            builder.Property(d => d.DigitoVerificador).HasColumnName("dv").IsFixedLength().HasMaxLength(1).IsRequired().IsUnicode(false);
            builder.Property(d => d.Quantidade).HasColumnName("quant").HasPrecision(13, 3);
            builder.Property(d => d.NumeroOrdem).HasColumnName("numord");
            // True is written as 1 and false as 0, so the column never gets null from this side.
            // On read, null or 0 gives false and any other value gives true, so a stored 2 reads
            // as true.
            builder.Property(d => d.EstoqueAtualizado).HasColumnName("AtuaItem")
                .HasConversion<decimal?>(
                v => v == true ? 1m : 0m,
                v => (v ?? 0m) != 0m
            );
            builder.Property(d => d.Unidade).HasColumnName("unidade").IsFixedLength().IsRequired().HasMaxLength(3).IsUnicode(false);
            builder.Property(d => d.Preco).HasColumnName("preco");
            builder.Property(d => d.NumeroOrdemDevolucao).HasColumnName("numorddev");
            builder.Property(d => d.FatorConversao).HasColumnName("faconv").HasPrecision(15, 8);
            builder.Property(d => d.ItemDevolucao).HasColumnName("ItemDev");            
            builder.Property(d => d.ValorIpi).HasColumnName("VALORIPI");
            builder.Property(d => d.ValorDesconto).HasColumnName("VALDESC");            
            builder.Property(d => d.PrecoTotal).HasColumnName("PRECOTOTAL");
            builder.Property(d => d.NumeroPedido).HasColumnName("NUMPED");
            builder.Property(d => d.DataChegada).HasColumnName("DtCheg");
            builder.Property(d => d.CustoVenda).HasColumnName("CustVen").HasPrecision(15, 5);
            // Unlike AtuaItem, null is kept in both directions. On read, only exactly 1 gives
            // true, so a stored 2 reads as false.
            builder.Property(d => d.CustoMedioAtualizado).HasColumnName("AtuCusto")
                .HasConversion(
                    to => to.HasValue ? (to == true ? 1 : 0) : (decimal?)null,
                    from => from.HasValue ? from == 1 : (bool?)null);
            builder.Property(d => d.Cst).HasColumnName("ct").HasMaxLength(3).IsUnicode(false);
            builder.Property(d => d.ValorSubstituicaoTributaria).HasColumnName("valsubstri").HasColumnType("decimal(17, 4)");
            builder.Property(d => d.BaseIcms).HasColumnName("baseicms").HasColumnType("decimal(17, 4)");
            builder.Property(d => d.AliquotaIcms).HasColumnName("aliqicms").HasColumnType("decimal(6, 2)");

            // Each item belongs to one Nota through NumeroOrdem and appears in that Nota's
            // ItensNota collection.
            builder.HasOne(n => n.Nota).WithMany(i => i.ItensNota).HasForeignKey(n => n.NumeroOrdem);
            builder.HasOne(d => d.Produto).WithMany().HasForeignKey(d => d.CodigoProduto);
            // The complement is matched on the pair (NumeroOrdem, Item) rather than on Id. This
            // makes that pair an alternate key, so it must be unique among items.
            builder.HasOne(i => i.Complemento).WithOne().HasForeignKey<ItemNotaFiscalEntradaComplemento>(c => new { c.NumeroOrdem, c.Item} ).HasPrincipalKey<ItemNotaFiscalEntrada>(p => new { p.NumeroOrdem, p.Item });
        }                
    }
}
