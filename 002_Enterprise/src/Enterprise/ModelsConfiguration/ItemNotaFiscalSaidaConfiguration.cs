/*
 * Maps the outgoing invoice item ItemNotaFiscalSaida onto the ItNFSaiCad table for Entity
 * Framework Core, giving each property its column name, width, precision or type. An item is
 * identified by NumeroOrdem plus Item, and NumeroOrdem is also the foreign key to its Nota, so all
 * items of one note share it. Two nullable flags are stored as decimal 1/0, and the item links to
 * an optional product by code and to a one-to-one complement sharing the same composite key.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Enterprise.ModelsConfiguration {

    public class ItemNotaFiscalSaidaConfiguration : IEntityTypeConfiguration<ItemNotaFiscalSaida> {
        public void Configure(EntityTypeBuilder<ItemNotaFiscalSaida> builder) {
            builder.ToTable("ItNFSaiCad");
            // Composite key: several rows may share NumeroOrdem (same note), but never the same
            // NumeroOrdem and Item pair; Id takes no part in it.
            builder.HasKey(n => new { n.NumeroOrdem, n.Item });
            // Id is only marked as filled by the database on insert; it is not the key, so Find
            // must be given NumeroOrdem and Item instead.
            builder.Property(n => n.Id).ValueGeneratedOnAdd();
            // Fixed length plus non-Unicode makes a fixed-width single-byte text column of 13
            // characters; the other code columns below use the same pattern.
            builder.Property(n => n.NumeroNota).HasColumnName("numnota").IsFixedLength().IsRequired().HasMaxLength(13).IsUnicode(false);
            builder.Property(n => n.Serie).HasColumnName("serie").IsFixedLength().IsRequired().HasMaxLength(3).IsUnicode(false);
            builder.Property(n => n.CodigoProduto).HasColumnName("CodPro").IsFixedLength().IsRequired().HasMaxLength(5).IsUnicode(false);
            builder.Property(n => n.CodigoInterno).HasColumnName("codinterno").IsFixedLength().HasMaxLength(17).IsUnicode(false);
            builder.Property(n => n.DigitoVerificador).HasColumnName("dv").IsFixedLength().IsRequired().HasMaxLength(1).IsUnicode(false);
            // Precision 13, scale 3 allows 10 integer digits and 3 decimals, e.g. 1234567890.123.
            builder.Property(n => n.Quantidade).HasColumnName("quant").HasPrecision(13, 3);
            builder.Property(n => n.NumeroOrdem).HasColumnName("numord");
            builder.Property(n => n.Unidade).HasColumnName("unidade").IsFixedLength().IsRequired().HasMaxLength(3).IsUnicode(false);
            builder.Property(n => n.Preco).HasColumnName("preco");
            builder.Property(n => n.ItemPedido).HasColumnName("ItemPedido");
            builder.Property(n => n.Item).HasColumnName("Item").HasMaxLength(5).IsUnicode(false);
            builder.Property(n => n.AliquitaIpi).HasColumnName("ALIQIPI");
            builder.Property(n => n.ValorDesconto).HasColumnName("VALDESC");
            // Stores the nullable bool as decimal: true becomes 1, false 0, null stays null; on
            // read only exactly 1 gives true, so a stored 2 reads back as false.
            builder.Property(n => n.EstoqueAtualizado).HasColumnName("AtuaItem").HasConversion(to => to.HasValue ? to.Value ? 1 : 0 : (decimal?)null, from => from.HasValue ? from.Value == 1 : (bool?)null);
            builder.Property(n => n.CustoMedioAtualizado).HasColumnName("AtuCusto").HasConversion(to => to.HasValue ? to.Value ? 1 : 0 : (decimal?)null, from => from.HasValue ? from.Value == 1 : (bool?)null);
            builder.Property(n => n.CodigoFilial).HasColumnName("Filial").IsFixedLength().IsRequired().HasMaxLength(2).IsUnicode(false);
            builder.Property(n => n.Cst).HasColumnName("ct").HasMaxLength(3).IsUnicode(false);
            builder.Property(n => n.ValorCustoMedio).HasColumnName("custtran").HasPrecision(17, 5);
            builder.Property(n => n.ValorICMSCustoMedio).HasColumnName("icmtran");
            builder.Property(n => n.NumeroOrdemDevolucao).HasColumnName("NumOrdDev");
            builder.Property(n => n.ItemDevolucao).HasColumnName("ItemDev").HasMaxLength(5).IsUnicode(false);
            builder.Property(n => n.CodigoFiscalOperacao).HasColumnName("cfo").IsFixedLength().HasMaxLength(4).IsUnicode(false);
            builder.Property(n => n.CodigoMensagemTributaria).HasColumnName("cm").IsFixedLength().IsRequired().HasMaxLength(2).IsUnicode(false);
            builder.Property(n => n.CodigoClassificacaoFiscal).HasColumnName("cf").IsFixedLength().IsRequired().HasMaxLength(4).IsUnicode(false);
            builder.Property(n => n.PrecoVendaTabela).HasColumnName("precotab").HasDefaultValue(decimal.Zero).HasColumnType("numeric(18, 5)");
            builder.Property(n => n.DataEmissao).HasColumnName("dtemis").HasColumnType("smalldatetime");
            builder.Property(n => n.QuantidadeDevolvida).HasColumnName("quantdev").HasColumnType("decimal(13, 3)");

            // chave extrangeira para a nota
            builder.HasOne(n => n.Nota)
                .WithMany(i => i.ItensNota)
                .HasForeignKey(n => n.NumeroOrdem);

            // chave extrangeira para o produto
            builder.HasOne(i => i.Produto)
                .WithMany()
                .HasPrincipalKey(p => p.Codigo)
                .HasForeignKey(p => p.CodigoProduto)
                .IsRequired(false);

            // chave extrangeira para o complemento
            builder.HasOne(i => i.Complemento)
                .WithOne()
                .HasForeignKey<ItemNotaFiscalSaidaComplemento>(p => new { p.NumeroOrdem, p.Item });
        }
    }
}
