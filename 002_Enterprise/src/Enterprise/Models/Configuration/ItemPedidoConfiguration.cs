/*
 * Maps the ItemPedido entity onto the legacy ItemCliCad table for Entity Framework Core. Configure
 * is called by EF when the model is built, and it sets the primary key, column names, decimal
 * precision and text shapes, and database defaults. It also wires the item to its order, product,
 * branch and one-to-one complement. All work happens in that single call, and the result is fixed
 * for the life of the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ItemPedidoConfiguration : IEntityTypeConfiguration<ItemPedido>
{
    public void Configure(EntityTypeBuilder<ItemPedido> builder)
    {
        // The key is NumeroItem alone, not paired with NumeroPedido, so an item number must be
        // unique across the whole table. The Complemento relationship below also points at this
        // key.
        builder.ToTable("ItemCliCad").HasKey(i => i.NumeroItem);
        builder.Property(i => i.NumeroItem).HasColumnName("item");
        builder.Property(i => i.NumeroPedido).HasColumnName("numped");
        builder.Property(i => i.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
        builder.Property(i => i.DigitoVerificador).HasColumnName("dv");
        // Precision 13 with scale 3 allows ten integer digits and three decimals, for example
        // 9999999999.999. The other 13,3 quantity columns share this range.
        builder.Property(i => i.Quantidade).HasColumnName("quant").HasPrecision(13, 3);
        builder.Property(i => i.Unidade).HasColumnName("unid");
        // Precision 15 with scale 5 leaves ten integer digits, so the largest price is
        // 9999999999.99999.
        builder.Property(i => i.Preco).HasColumnName("preco").HasPrecision(15, 5);
        builder.Property(i => i.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
        builder.Property(i => i.CodigoFilialRetirada).HasColumnName("filialretirada");
        // With a database default, EF leaves this column out of an INSERT when the property holds
        // its CLR default. The database then stores an empty string instead.
        builder.Property(i => i.Reserva).HasColumnName("reserva").HasColumnType("varchar").HasDefaultValue(string.Empty);
        builder.Property(i => i.ValorIPI).HasColumnName("ValorIPI");
        builder.Property(i => i.DescontoAcumuladoPorItem).HasColumnName("descrate").HasPrecision(18, 5);
        builder.Property(i => i.PrecoTabela).HasColumnName("PrecoUniTOrig");
        builder.Property(i => i.TipoEntrega).HasColumnName("Tipoentr");
        builder.Property(i => i.SituacaoFaturamento).HasColumnName("SITFAT");


        // One-to-one link: the complement row holds NumeroItemPedido, which must match this item's
        // NumeroItem. That makes ItemPedido the principal side.
        builder.HasOne(e => e.Complemento)
            .WithOne(c => c.ItemPedido)
            .HasPrincipalKey<ItemPedido>(i => i.NumeroItem)
            .HasForeignKey<ItemPedidoComplemento>(c => c.NumeroItemPedido);

        // No principal key is named, so NumeroPedido refers to the primary key of Pedido.
        // Pedido.ItensPedido is the inverse collection.
        builder
            .HasOne(i => i.Pedido)
            .WithMany(p => p.ItensPedido)
            .HasForeignKey(i => i.NumeroPedido);

        // WithMany() has no argument, so Produto has no navigation back to its items. Naming
        // Codigo as the principal key makes it an alternate key in the model, so product codes
        // must be unique.
        builder
            .HasOne(i => i.Produto)
            .WithMany()
            .HasPrincipalKey(p => p.Codigo)
            .HasForeignKey(i => i.CodigoProduto);

        // The branch link joins on CodigoFilial on both sides rather than on the Filial primary
        // key. CodigoFilial therefore acts as an alternate key of Filial.
        builder
            .HasOne(i => i.Filial)
            .WithMany()
            .HasPrincipalKey(i => i.CodigoFilial)
            .HasForeignKey(i => i.CodigoFilial);

        builder.Property(i => i.AliquotaIPI).HasColumnName("aliqipi").HasPrecision(15, 2);
        // MaxLength 2 with IsUnicode(false) and IsFixedLength() describes a two-character,
        // fixed-width, non-Unicode text column. The later mappings with the same chain follow this
        // pattern at their own lengths.
        builder.Property(i => i.Cmipi).HasColumnName("CMIPI").HasMaxLength(2).IsUnicode(false).IsFixedLength();
        builder.Property(i => i.CodigoVendedor).HasColumnName("CODVEND").HasMaxLength(5).IsUnicode(false).HasDefaultValue(string.Empty).IsFixedLength();
        // Precision 15,2 keeps two decimals. When the property holds its CLR default at insert,
        // the database supplies zero.
        builder.Property(i => i.CustoReposicao).HasColumnName("custoreposicao").HasDefaultValue(decimal.Zero).HasPrecision(15, 2);
        builder.Property(i => i.DescontoUnitario).HasColumnName("descunit").HasPrecision(18, 5);
        builder.Property(i => i.DataPrevisaoEntrega).HasColumnName("dtprevent");
        builder.Property(i => i.Entregaexped).HasColumnName("entregaexped").HasMaxLength(1).IsUnicode(false).IsFixedLength();
        builder.Property(i => i.Faconv).HasColumnName("faconv").HasPrecision(15, 8);
        builder.Property(i => i.Fator1).HasColumnName("fator1").HasPrecision(15, 8);
        builder.Property(i => i.Fator2).HasColumnName("fator2").HasPrecision(15, 8);
        // Precision 7 with scale 5 allows only two integer digits, so the largest value is
        // 99.99999.
        builder.Property(i => i.Fatoraux).HasColumnName("fatoraux").HasDefaultValue(decimal.Zero).HasPrecision(7, 5);
        // Precision 1 with scale 0 holds a single digit from -9 to 9. The other 1,0 columns in
        // this block share this range.
        builder.Property(i => i.FaturamentoDireto).HasColumnName("faturamentodireto").HasDefaultValue(decimal.Zero).HasPrecision(1, 0);
        builder.Property(i => i.FilialCliente).HasColumnName("filialcli").HasMaxLength(2).IsUnicode(false).IsFixedLength();
        builder.Property(i => i.FilialTransferencia).HasColumnName("filialtransferencia").HasMaxLength(2).IsUnicode(false).HasDefaultValue(string.Empty).IsFixedLength();
        builder.Property(i => i.ComissionamentoFaixaDesconto).HasColumnName("FLAGCOMFAIXA").HasPrecision(1, 0);
        builder.Property(i => i.FlagEmit).HasColumnName("FlagEmit").HasDefaultValue(decimal.Zero).HasPrecision(1, 0);
        builder.Property(i => i.Flagoferta).HasColumnName("flagoferta").HasDefaultValue(decimal.Zero).HasPrecision(1, 0);
        // Precision 5, scale 0 stores whole numbers up to 99999.
        builder.Property(i => i.GarantiaVenda).HasColumnName("garantiavenda").HasPrecision(5, 0);
        builder.Property(i => i.ClienteCentroCustoId).HasColumnName("ID_CLIENTECENTROCUSTO");
        // IsRequired makes the column non-null. The empty-string default is used when the property
        // holds its CLR default at insert.
        builder.Property(i => i.ItemFat).HasColumnName("ItemFat").IsRequired().HasMaxLength(5).IsUnicode(false).HasDefaultValue(string.Empty).IsFixedLength();
        builder.Property(i => i.ItemRelacionado).HasColumnName("itemrelacionado").HasDefaultValue(0);
        builder.Property(i => i.ItemSelecionado).HasColumnName("itemselecionado").HasDefaultValue(decimal.Zero).HasPrecision(1, 0);
        builder.Property(i => i.ItemServico).HasColumnName("ITEMSERVICO").HasDefaultValue(0);
        builder.Property(i => i.Libest).HasColumnName("libest").HasPrecision(1, 0);
        builder.Property(i => i.CodigoSenhaQuantidadeIndisponivel).HasColumnName("libquant").HasMaxLength(5).IsUnicode(false).IsFixedLength();
        builder.Property(i => i.Lotenf).HasColumnName("lotenf").HasMaxLength(20).IsUnicode(false).IsFixedLength();
        builder.Property(i => i.Mostruario).HasColumnName("mostruario").HasDefaultValue(decimal.Zero).HasPrecision(1, 0);
        builder.Property(i => i.QuantidadeEfetivaEntrega).HasColumnName("novquanent").HasPrecision(13, 3);
        // This column is required but has no default value, so a value must be set before the row
        // is saved.
        builder.Property(i => i.CodigoCarga).HasColumnName("numcarga").IsRequired().HasMaxLength(1).IsUnicode(false).IsFixedLength();
        builder.Property(i => i.NumeroOrdem).HasColumnName("numord");
        builder.Property(i => i.NumeroOrdemNotaFiscalFaturamento).HasColumnName("numordfat").HasDefaultValue(0);
        builder.Property(i => i.NumeroOrdemNotaFiscalRetiradaItem).HasColumnName("numordret").HasDefaultValue(0);
        builder.Property(i => i.NumeroOrdemNotaFiscalTransferencia).HasColumnName("numordtransf").HasDefaultValue(0);
        builder.Property(i => i.NumeroPedidoTransferencia).HasColumnName("numpedfil").HasDefaultValue(0);
        builder.Property(i => i.Numpedfilial).HasColumnName("NUMPEDFILIAL").HasDefaultValue(0);
        builder.Property(i => i.Observacao).HasColumnName("obs").HasMaxLength(5).IsUnicode(false).IsFixedLength();
        builder.Property(i => i.OrdemProducao).HasColumnName("ordprod").HasMaxLength(5).IsUnicode(false).IsFixedLength();
        // Precision 3, scale 0 stores whole numbers up to 999.
        builder.Property(i => i.PaginaOrdemSeparacao).HasColumnName("PaginaOrdemSeparacao").HasDefaultValue(decimal.Zero).HasPrecision(3, 0);
        builder.Property(i => i.Pendente).HasColumnName("pendente").HasDefaultValue(decimal.Zero).HasPrecision(1, 0);
        builder.Property(i => i.PendenteEstoque).HasColumnName("pendest").HasPrecision(1, 0);
        builder.Property(i => i.PercentualComissao).HasColumnName("PERCCOM").HasPrecision(5, 2);
        builder.Property(i => i.Percfaixadesc).HasColumnName("PERCFAIXADESC").HasPrecision(5, 2);
        builder.Property(i => i.Percfaixadesconto).HasColumnName("PERCFAIXADESCONTO").HasPrecision(5, 2);
        // Precision 6,2 allows up to 9999.99, one integer digit more than the 5,2 percentage
        // columns just above, which stop at 999.99.
        builder.Property(i => i.PercentualDesconto).HasColumnName("perdesc").HasPrecision(6, 2);
        builder.Property(i => i.Planosemjuros).HasColumnName("PLANOSEMJUROS").HasPrecision(1, 0);
        // Precision 17,2 allows fifteen integer digits and two decimals.
        builder.Property(i => i.PrecoUnitarioComIcms).HasColumnName("PRECOCOMICMS").HasDefaultValue(decimal.Zero).HasPrecision(17, 2);
        builder.Property(i => i.Precocomis).HasColumnName("PRECOCOMIS").HasPrecision(15, 2);
        builder.Property(i => i.Precocomp).HasColumnName("precocomp").HasPrecision(15, 5);
        builder.Property(i => i.Preconf).HasColumnName("preconf").HasPrecision(15, 5);
        // The order of HasPrecision and HasDefaultValue in the chain has no effect; both settings
        // apply to the same property.
        builder.Property(i => i.PrecoOferta).HasColumnName("PRECOOFERTA").HasPrecision(15, 5).HasDefaultValue(decimal.Zero);
        builder.Property(i => i.Precostx).HasColumnName("precostx").HasPrecision(15, 2);
        builder.Property(i => i.PrecoSemTaxaFinanceira).HasColumnName("PRECOTX").HasPrecision(15, 2);
        builder.Property(i => i.QuantidadeDisponivelLiberada).HasColumnName("qtddisplib").HasPrecision(13, 3);
        builder.Property(i => i.Quantcan).HasColumnName("quantcan").HasDefaultValue(decimal.Zero).HasPrecision(13, 3);
        builder.Property(i => i.Quantdisp).HasColumnName("quantdisp").HasDefaultValue(decimal.Zero).HasPrecision(13, 3);
        // Unlike the other quantity columns, which use 13,3, this one keeps two decimal places, so
        // a value such as 1.125 cannot be stored exactly.
        builder.Property(i => i.QuantidadeEntregue).HasColumnName("quantent").HasPrecision(15, 2);
        builder.Property(i => i.Quantped).HasColumnName("quantped").HasDefaultValue(decimal.Zero).HasPrecision(13, 3);
        builder.Property(i => i.QuantidadeSolicitada).HasColumnName("QUANTSOLICITADA").HasDefaultValue(decimal.Zero).HasPrecision(13, 3);
        builder.Property(i => i.CadastroFaixaDescontoOid).HasColumnName("RCADASTROFAIXADESCONTO");
        builder.Property(i => i.CarenciaParcelaOid).HasColumnName("rcarenciaparcela");
        builder.Property(i => i.Rdocentrada).HasColumnName("rdocentrada").HasDefaultValue(0);
        builder.Property(i => i.Rdocplano).HasColumnName("rdocplano").HasDefaultValue(0);
        builder.Property(i => i.SequenciaOrdemSeparacao).HasColumnName("SequenciaOrdemSeparacao").HasMaxLength(1).IsUnicode(false).HasDefaultValue(string.Empty).IsFixedLength();
        builder.Property(i => i.Situacao).HasColumnName("situacao").HasMaxLength(2).IsUnicode(false).IsFixedLength();
        // No column name is given here, so EF's naming convention maps the property to a column
        // named TemSeguro.
        builder.Property(i => i.TemSeguro).HasPrecision(1, 0);
        builder.Property(i => i.TpaCod).HasColumnName("tpa_cod").HasMaxLength(2).IsUnicode(false).IsFixedLength();
        builder.Property(i => i.ValorDesconto).HasColumnName("valdesc").HasPrecision(15, 2);
        builder.Property(i => i.Valentrada).HasColumnName("valentrada").HasDefaultValue(decimal.Zero).HasPrecision(15, 2);
        builder.Property(i => i.Validadenf).HasColumnName("validadenf");
        // Precision 17,5 gives twelve integer digits and five decimals, finer than the two-decimal
        // amount columns around it.
        builder.Property(i => i.ValorIcms).HasColumnName("VALORICMS").HasDefaultValue(decimal.Zero).HasPrecision(17, 5);
        builder.Property(i => i.Valoripitx).HasColumnName("VALORIPITX").HasPrecision(15, 2);
    }
}
