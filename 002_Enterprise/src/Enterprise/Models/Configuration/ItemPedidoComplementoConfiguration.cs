/*
 * Maps the ItemPedidoComplemento entity onto the ItemCliComplemento table with the Entity
 * Framework Core fluent API, for use when this configuration is applied to a model builder.
 * Configure sets the table and key, then goes through the properties one by one: it names each
 * column, fixes the precision and scale of numeric columns, and forces some text columns to
 * varchar. Three boolean properties get value converters that store them as numbers, each with
 * slightly different read rules. The class keeps no state, so the order of the Property calls does
 * not affect the mapping.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Stateless configuration class: EF Core calls Configure once per model build with a builder
    /// for ItemPedidoComplemento, and nothing else here is stored or shared.
    /// </summary>
    public class ItemPedidoComplementoConfiguration : IEntityTypeConfiguration<ItemPedidoComplemento>
    {
        public void Configure(EntityTypeBuilder<ItemPedidoComplemento> builder)
        {
            // The entity name and the table name differ, so without this line EF Core would look
            // for a table named after the entity or its DbSet, and every query and save for this
            // entity would fail.
            builder.ToTable("ItemCliComplemento");

            // The key is the single property NumeroItemPedido, stored in RITEM, not a pair with
            // NumeroPedido. Two tracked instances with the same RITEM value in one context
            // therefore clash, even if they belong to different orders.
            builder.HasKey(i => i.NumeroItemPedido);

            // HasPrecision(15, 2) means 15 digits in total, 2 of them after the point, so the
            // largest value is 9999999999999.99. This code does no rounding itself; extra decimals
            // are left to the provider and database.
            builder.Property(i => i.CotacaoMoeda).HasPrecision(15, 2).HasColumnName("COTACAOMOEDA");
            builder.Property(i => i.DescRateMoeda2).HasPrecision(15, 2).HasColumnName("DESCRATEMOEDA2");
            builder.Property(i => i.DataEmissaoAvulso).HasColumnName("DTEMISAVULSO");
            builder.Property(i => i.OidOferta).HasColumnName("ITEMOFERTA");
            // Precision 1 with scale 0 allows one digit with no fraction, 0 through 9. The same
            // shape repeats for the other one-digit columns further down, such as COMPRARTOTAL,
            // ENCOMENDA and PESAGEM.
            builder.Property(i => i.Montagem).HasPrecision(1, 0).HasColumnName("MONTAGEM");
            // Declaring varchar replaces the provider's default store type for this property with
            // non-Unicode varchar. No length is given here.
            builder.Property(i => i.NumeroNotaAvulso).HasColumnName("NUMNOTAAVULSO").HasColumnType("varchar");
            builder.Property(i => i.NumeroOrdemAvulso).HasColumnName("NUMORDAVULSO");
            builder.Property(i => i.NumeroPedido).HasColumnName("NUMPED");
            builder.Property(i => i.OidFuncionario).HasColumnName("OIDFUNCIONARIO");
            // Precision 6 with scale 2 allows values up to 9999.99, so 12.5 percent is stored as
            // 12.50.
            builder.Property(i => i.PercentualComissao).HasPrecision(6, 2).HasColumnName("PERCCOMISSAO");
            builder.Property(i => i.PesoFinal).HasPrecision(15, 3).HasColumnName("PESOFINAL");
            builder.Property(i => i.PesoInicial).HasPrecision(15, 3).HasColumnName("PESOINICIAL");
            builder.Property(i => i.PrecoBase).HasPrecision(15, 2).HasColumnName("PRECOBASE");
            builder.Property(i => i.PrecoMoeda2).HasPrecision(15, 2).HasColumnName("PRECOMOEDA2");
            builder.Property(i => i.OidConcorrente).HasColumnName("RCONCORRENTE");
            builder.Property(i => i.NumeroItemPedido).HasColumnName("RITEM");
            builder.Property(i => i.SerieAvulso).HasColumnName("SERIEAVULSO").HasColumnType("varchar");
            builder.Property(i => i.SituacaoConferencia).HasColumnName("SITCONF").HasColumnType("varchar");
            builder.Property(i => i.TpaSemDesconto).HasColumnName("TPASEMDESCONTO").HasColumnType("varchar");
            builder.Property(i => i.ValorIpiMoeda2).HasPrecision(15, 2).HasColumnName("VALORIPIMOEDA2");
            builder.Property(i => i.ValorNfAvulso).HasPrecision(15, 2).HasColumnName("VALORNFAVULSO");
            builder.Property(i => i.ComprarTotal).HasPrecision(1, 0).HasColumnName("COMPRARTOTAL");
            builder.Property(i => i.Encomenda).HasPrecision(1, 0).HasColumnName("ENCOMENDA");
            // Precision 5 with scale 2 allows values up to 999.99.
            builder.Property(i => i.MarkupReal).HasPrecision(5, 2).HasColumnName("MARKUPREAL");
            builder.Property(i => i.OidPesquisaDePreco).HasColumnName("OIDPESQUISADEPRECO");
            // Precision 4 with scale 2 leaves two integer digits, so the range tops out at 99.99
            // and a value of 100.00 does not fit this column.
            builder.Property(i => i.PercentualBonificacao).HasPrecision(4, 2).HasColumnName("PERCBONIFICACAO");
            builder.Property(i => i.PercentualComissaoVendedorExterno).HasPrecision(15, 2).HasColumnName("PERCCOMISVENDEXTORCAMENTO");
            builder.Property(i => i.PercentualComissaoOriginalVendedorExterno).HasPrecision(15, 2).HasColumnName("PERCCOMISVENDEXTORIGINAL");
            builder.Property(i => i.PercentualCustoFinanceiro).HasPrecision(5, 2).HasColumnName("PERCCUSTOFINANCEIRO");
            builder.Property(i => i.PrecoVendaMinimo).HasPrecision(15, 2).HasColumnName("PRECOVENDAMINIMO");
            builder.Property(i => i.ProdutoEmOferta).HasColumnName("PRODUTOEMOFERTA");
            builder.Property(i => i.OidSeguro).HasColumnName("RSEGURO");
            builder.Property(i => i.ValorCustoFrete).HasPrecision(15, 2).HasColumnName("VALCUSTOFRETE");
            builder.Property(i => i.ValorCustoReal).HasPrecision(15, 2).HasColumnName("VALCUSTOREAL");
            // Precision 13 with scale 2 allows values up to 99999999999.99, two integer digits
            // fewer than the 15,2 money columns around it.
            builder.Property(i => i.ValorSeguro).HasPrecision(13, 2).HasColumnName("VALORSEGURO");
            builder.Property(i => i.NumeroItemOriginal).HasColumnName("ITEMORIGINAL");
            builder.Property(i => i.DataMarcada).HasColumnName("DATAMARCADA");
            // Writing goes through the first lambda: true becomes 1.00, and false gives 0.00.
            // Reading goes through the second: any nonzero decimal is true. For example, 1.00 and
            // 2.50 both read as true and 0.00 reads as false. The provider type comes from this
            // converter, so the column is mapped as decimal.
            builder.Property(i => i.EntregaPosterior).HasConversion(
                        v => v.HasValue && v == true ? 1.00M : 0.00M, // convert from bool to decimal when writing to database  
                        v => v != 0) // convert from decimal to bool when reading from database  
                .HasColumnName("ENTREGAPOSTERIOR");
            builder.Property(i => i.LiberacaoBonificacao).HasColumnType("varchar").HasColumnName("LIBBONIFICACAO");
            builder.Property(i => i.PercentualDescontoUnitario).HasPrecision(6, 2).HasColumnName("PERCDESCTOUNITARIO");
            builder.Property(i => i.PrecoTabela).HasPrecision(15, 2).HasColumnName("PRECOTABELA");
            builder.Property(i => i.PrecoUnitarioComercial).HasPrecision(15, 2).HasColumnName("PRECOUNITARIOCOMERCIAL");
            builder.Property(i => i.RateioOutrasDespesas).HasPrecision(1, 0).HasColumnName("RATEIOOUTRASDESPESAS");
            // Precision 20 with scale 0 holds a whole number of up to 20 digits and no fractional
            // part.
            builder.Property(i => i.CodigoLista).HasPrecision(20, 0).HasColumnName("RCODLISTA");
            builder.Property(i => i.Turno).HasColumnName("TURNO").HasColumnType("varchar");
            builder.Property(i => i.ValorSubstituicaoTributaria).HasPrecision(15, 2).HasColumnName("VALORSUBSTRIBUTARIA");
            builder.Property(i => i.VendaDeSeguro).HasPrecision(1, 0).HasColumnName("VENDADESEGURO");
            builder.Property(i => i.VendaDeServico).HasPrecision(1, 0).HasColumnName("VENDADESERVICO");
            builder.Property(i => i.ItemNf).HasColumnName("ITEMNF").HasColumnType("varchar");
            builder.Property(i => i.QuantidadeSaga).HasPrecision(13, 3).HasColumnName("QUANTSAGA");
            // Unlike ENTREGAPOSTERIOR, a read here is true only when the stored value is exactly
            // 1. A stored 2 reads as false, while on write true becomes 1 and anything else
            // becomes 0.
            builder.Property(i => i.SimplesRemessa).HasColumnName("SIMPLESREMESSA").HasConversion<decimal>(to => to == true ? 1 : 0, //to provider
                                                                                                    from => from == 1);
            builder.Property(i => i.Ambiente).HasColumnName("AMBIENTE").HasColumnType("varchar");
            // Scale 4 keeps four decimal places, for example 5.1234, with up to 13 digits before
            // the point.
            builder.Property(i => i.C2moetran).HasPrecision(17, 4).HasColumnName("C2MOETRAN");
            builder.Property(i => i.CorOid).HasColumnName("CODCOR");
            builder.Property(i => i.CodigoDepositoDestino).HasColumnName("CODIGODEPOSITODESTINO").HasColumnType("varchar");
            builder.Property(i => i.CodigoDepositoOrigem).HasColumnName("CODIGODEPOSITOORIGEM").HasColumnType("varchar");
            builder.Property(i => i.CodigoProdutoTinta).HasColumnName("CODPROTINTA").HasColumnType("varchar");
            builder.Property(i => i.Codtran).HasColumnName("CODTRAN").HasColumnType("varchar");
            builder.Property(i => i.Codtran2).HasColumnName("CODTRAN2").HasColumnType("varchar");
            builder.Property(i => i.CodVend).HasColumnName("CODVEND").HasColumnType("varchar");
            builder.Property(i => i.ConjuntoRelacionado).HasColumnName("CONJUNTORELACIONADO").HasColumnType("varchar");
            builder.Property(i => i.Contrato).HasColumnName("CONTRATO");
            builder.Property(i => i.CustoMedioGerencial).HasPrecision(18, 2).HasColumnName("CUSTOMEDIOGERENCIAL");
            // Precision 17 with scale 6 keeps six decimals, so 0.000001 is the smallest nonzero
            // step.
            builder.Property(i => i.CustoVenda).HasPrecision(17, 6).HasColumnName("CUSTOVENDA");
            // Precision 17 with scale 5 keeps five decimals, the same shape as ICMTRAN and
            // PRECODESDOBRAMENTO.
            builder.Property(i => i.CustoTran).HasPrecision(17, 5).HasColumnName("CUSTTRAN");
            builder.Property(i => i.DescricaoProdutoEmissaoNf).HasColumnName("DESCRPRODUTONF").HasColumnType("varchar");
            builder.Property(i => i.Desdobrar).HasPrecision(1, 0).HasColumnName("DESDOBRAR");
            builder.Property(i => i.EtiquetaPesagem).HasPrecision(1, 0).HasColumnName("ETIQUETAPESAGEM");
            builder.Property(i => i.IcmsCompra).HasPrecision(15, 2).HasColumnName("ICMSCOMPRA");
            builder.Property(i => i.IcmsTran).HasPrecision(17, 5).HasColumnName("ICMTRAN");
            builder.Property(i => i.IdTinta).HasColumnName("IDTINTA");
            builder.Property(i => i.ImprimeSegundaUnidade).HasPrecision(1, 0).HasColumnName("IMPRIME2UNIDADE");
            builder.Property(i => i.Incluidoecf).HasPrecision(1, 0).HasColumnName("INCLUIDOECF");
            builder.Property(i => i.ItemDesmembrado).HasColumnName("ITEMDESMEMBRADO");
            // The store type is forced to varchar, so in the database this column holds text, and
            // comparisons or sorting done there treat it as text.
            builder.Property(i => i.DataLiberacaoMaxEntrega).HasColumnName("LIBDTMAXENTREGA").HasColumnType("varchar");
            builder.Property(i => i.NumeroCupom).HasColumnName("NUMEROCUPOM").HasColumnType("varchar");
            builder.Property(i => i.NumeroOrdentracoLigada).HasColumnName("NUMORDENTRACOLIGADA");
            builder.Property(i => i.NumeroSaidaColigada).HasColumnName("NUMORDSAIDACOLIGADA");
            builder.Property(i => i.Observacao).HasColumnName("OBSERVACAO").HasColumnType("varchar");
            builder.Property(i => i.PedidoCompra).HasColumnName("PEDIDOCOMPRA");
            builder.Property(i => i.PercDesctoAdicionalOferta).HasPrecision(5, 2).HasColumnName("PERCDESCTOADICIONALOFERTA");
            builder.Property(i => i.Pesagem).HasPrecision(1, 0).HasColumnName("PESAGEM");
            builder.Property(i => i.PrecoCustoUnitarioAreaVenda).HasPrecision(15, 2).HasColumnName("PRECOCUSTOUNITAREAVENDA");
            builder.Property(i => i.PrecoDesdobramento).HasPrecision(17, 5).HasColumnName("PRECODESDOBRAMENTO");
            builder.Property(i => i.PrecoNftx).HasPrecision(15, 5).HasColumnName("PRECONFTX");
            builder.Property(i => i.PrecoVendaMk).HasPrecision(18, 2).HasColumnName("PRECOVENDAMK");
            builder.Property(i => i.Profexterno).HasColumnName("PROFEXTERNO");
            builder.Property(i => i.Profinterno).HasColumnName("PROFINTERNO");
            // The three QUANT1 columns use precision 13 with scale 3, so quantities keep three
            // decimals, for example 1.250, up to 9999999999.999.
            builder.Property(i => i.QuantidadePrimeiraUnidadeLiberada).HasPrecision(13, 3).HasColumnName("QUANT1LIBERADA");
            builder.Property(i => i.QuantidadePrimeiraUnidadeInformada).HasPrecision(13, 3).HasColumnName("QUANT1REAL");
            builder.Property(i => i.QuantidadePrimeiraUnidadeCalculada).HasPrecision(13, 3).HasColumnName("QUANT1TEORICO");
            builder.Property(i => i.QuantidadeRecebidaContrato).HasPrecision(15, 3).HasColumnName("QUANTATENDIDACONTRATO");
            builder.Property(i => i.QuantidadeFaturadaAnterior).HasPrecision(15, 3).HasColumnName("QUANTFATURADAANTERIOR");
            builder.Property(i => i.QuantidadePendente).HasPrecision(15, 3).HasColumnName("QUANTPENDENTE");
            builder.Property(i => i.Reenvio).HasColumnType("varchar").HasColumnName("REENVIO");
            builder.Property(i => i.ReservaSimplificada).HasPrecision(1, 0).HasColumnName("RESERVASIMPLIFICADA");
            builder.Property(i => i.Ritemclasse).HasColumnName("RITEMCLASSE");
            builder.Property(i => i.SituacaoManutencao).HasPrecision(1, 0).HasColumnName("SITMANUT");
            builder.Property(i => i.StatusConferenciaWms).HasPrecision(1, 0).HasColumnName("STATUSCONFERENCIAWMS");
            builder.Property(i => i.TabelaUtilizada).HasColumnName("TABELAUTILIZADA");
            builder.Property(i => i.TrocouFilialRetirada).HasPrecision(1, 0).HasColumnName("TROCOUFILIALRETIRADA");
            builder.Property(i => i.UnidadePedida).HasColumnName("UNIDPEDIDA").HasColumnType("varchar");
            builder.Property(i => i.Usulibaltprecomargem).HasColumnName("USULIBALTPRECOMARGEM").HasColumnType("varchar");
            builder.Property(i => i.ValorDescontoMaximo).HasPrecision(15, 2).HasColumnName("VALORDESCONTOMAXIMO");
            builder.Property(i => i.ValorTaxaIpi).HasPrecision(15, 2).HasColumnName("VALORIPITX");
            builder.Property(i => i.ValorSubsTributariaTx).HasPrecision(15, 2).HasColumnName("VALORSUBSTRIBUTARIATX");
            builder.Property(i => i.ValorSubsTributariaUnt).HasPrecision(15, 2).HasColumnName("VALORSUBSTRIBUTARIAUNT");
            // The column name is given in lowercase, unlike most columns here. Whether it matches
            // an upper-case column in the table depends on the database's identifier rules.
            builder.Property(i => i.DescricaoTemporaria).HasColumnName("descricaotemporaria").HasColumnType("varchar");

            // nameof makes the column name equal to the property name, "DataCancelamento".
            // Renaming the property in code also renames the column EF Core expects, which stops
            // it from matching the existing table.
            builder.Property(i => i.DataCancelamento).HasColumnName(nameof(ItemPedidoComplemento.DataCancelamento));
            // If the property still holds its CLR default when the row is inserted, EF Core leaves
            // the column out of the INSERT and the database default 0 applies. Precision 5 with
            // scale 2 limits the value to 999.99.
            builder.Property(i => i.ComisOferta).HasColumnName(nameof(ItemPedidoComplemento.ComisOferta)).HasDefaultValue(0M)
                                                .HasPrecision(5, 2);
            builder.Property(i => i.Cf).HasColumnType("varchar").HasColumnName("CF");
            builder.Property(i => i.Cm).HasColumnType("varchar").HasColumnName("CM");
            builder.Property(i => i.Usomens).HasColumnType("varchar").HasColumnName("USOMENS");
            builder.Property(i => i.Tipomens).HasColumnType("varchar").HasColumnName("TIPOMENS");
            builder.Property(i => i.BaseIcms).HasPrecision(6, 2).HasColumnName("BASEICMS");
            builder.Property(i => i.AliquotaIcms).HasPrecision(6, 2).HasColumnName("ALIQICMS");
            builder.Property(i => i.ValorIcms).HasPrecision(15, 2).HasColumnName("VALORICMS");
            // The property name is PrecoComCescontoDeIcms, while the column is
            // PRECOCOMDESCONTODEICMS. The mapping ties them explicitly, so the differing spelling
            // has no effect on the SQL.
            builder.Property(i => i.PrecoComCescontoDeIcms).HasPrecision(1, 0).HasColumnName("PRECOCOMDESCONTODEICMS");
            builder.Property(i => i.AliquotaPis).HasPrecision(6, 2).HasColumnName("ALIQPIS");
            builder.Property(i => i.ValorPis).HasPrecision(15, 2).HasColumnName("VALORPIS");
            builder.Property(i => i.AliquotaCofins).HasPrecision(6, 2).HasColumnName("ALIQCOFINS");
            builder.Property(i => i.ValorCofins).HasPrecision(15, 2).HasColumnName("VALORCOFINS");
            // The column takes the property's own name through nameof, with precision 5 and scale
            // 2, for a maximum of 999.99.
            builder.Property(i => i.PercPrecoVendaMadeira).HasPrecision(5, 2).HasColumnName(nameof(ItemPedidoComplemento.PercPrecoVendaMadeira));
            builder.Property(i => i.Percomissaoindicador).HasPrecision(9, 2).HasColumnName("PERCOMISSAOINDICADOR");
            // No precision or column type is set, so the default mapping for this property's type
            // applies to PERCMVA.
            builder.Property(i => i.Percmva).HasColumnName("PERCMVA");
            builder.Property(i => i.RCodPro).HasColumnName("rCodPro").HasColumnType("varchar");
            builder.Property(i => i.Descicmssuframa).HasPrecision(15, 2).HasColumnName("DESCICMSSUFRAMA");
            builder.Property(i => i.Linhaordcompra).HasPrecision(6, 0).HasColumnName("LINHAORDCOMPRA");
            builder.Property(i => i.Sitmon).HasColumnName("SITMON").HasColumnType("varchar");
            // Precision 5 with scale 5 puts all five digits after the point, so only values below
            // 1 in magnitude fit: 0.12345 is valid, 1.0 is not.
            builder.Property(i => i.Perdescunitdestacado).HasPrecision(5, 5).HasColumnName("PERDESCUNITDESTACADO");
            builder.Property(i => i.ImprimiuComprovanteEntrega).HasColumnName("IMPRIMIUCOMPROVANTEENTREGA");
            // This column name is mixed case, PercFrete, and is used exactly as written, as with
            // DesativaRegimeEspecial and ValorFreteUnitario.
            builder.Property(i => i.PercFrete).HasPrecision(5, 2).HasColumnName("PercFrete");
            builder.Property(i => i.Nfci).HasColumnName("NFCI").HasColumnType("varchar");
            builder.Property(i => i.FciNumordOrigem).HasColumnName("FCI_NUMORDORIGEM");
            builder.Property(i => i.FciRitemorigem).HasColumnName("FCI_RITEMORIGEM").HasColumnType("varchar");
            builder.Property(i => i.DescontoEntrega).HasPrecision(15, 2).HasColumnName("DESCONTOENTREGA");
            builder.Property(i => i.PrioridadeMontagem).HasPrecision(1, 0).HasColumnName("PRIORIDADEMONTAGEM");
            builder.Property(i => i.DispensaSeparacao).HasPrecision(1, 0).HasColumnName("DISPENSASEPARACAO");
            builder.Property(i => i.DesativaRegimeEspecial).HasPrecision(1, 0).HasColumnName("DesativaRegimeEspecial");
            builder.Property(i => i.DataInicioSeparacao).HasColumnName("DTINICIOSEPARACAO");
            builder.Property(i => i.DataFimSeparacao).HasColumnName("DTFIMSEPARACAO");
            builder.Property(i => i.DescontoGeral).HasPrecision(15, 2).HasColumnName("DESCONTOGERAL");
            // The store type is fixed to smallint instead of whatever EF Core would infer from the
            // property type, and the column name comes from nameof.
            builder.Property(i => i.ConferirAntesConfirmar).HasColumnType("smallint").HasColumnName(nameof(ItemPedidoComplemento.ConferirAntesConfirmar));
            builder.Property(i => i.ReferenciaItem).HasColumnType("varchar").HasColumnName(nameof(ItemPedidoComplemento.ReferenciaItem));
            builder.Property(i => i.OrdemItem).HasColumnName(nameof(ItemPedidoComplemento.OrdemItem));
            builder.Property(i => i.CustoPonderado).HasPrecision(15, 5).HasColumnName("CUSTOPONDERADO");
            builder.Property(i => i.OidModalidadeEntrega).HasColumnName("OIDMODENTREGA");
            builder.Property(i => i.IdPontoRetirada).HasColumnName("IDPONTORETIRADA");
            builder.Property(i => i.Remessa).HasColumnName("REMESSA");
            // Precision 5 with scale 0 allows whole numbers up to 99999.
            builder.Property(i => i.OrdemEntrega).HasPrecision(5, 0).HasColumnName("ORDEMENTREGA");
            builder.Property(i => i.FretePesoOuCubagemId).HasColumnName("IDFretePesoOuCubagem");
            builder.Property(i => i.IdFreteEspecial).HasColumnName("IDFreteEspecial");
            builder.Property(i => i.ValorFreteUnitario).HasPrecision(15, 2).HasColumnName("ValorFreteUnitario");
            builder.Property(i => i.CustoBaseIcms).HasPrecision(15, 2).HasColumnName("CUSTOBASEICMS");
            builder.Property(i => i.Rseparador).HasColumnName("RSEPARADOR");
            builder.Property(i => i.Rconferente).HasColumnName("RCONFERENTE");
            builder.Property(i => i.DataInicioConferencia).HasColumnName("DTINICIOCONFERENCIA");
            builder.Property(i => i.DataFimConferencia).HasColumnName("DTFIMCONFERENCIA");
            builder.Property(i => i.PreservaDesconto).HasPrecision(1, 0).HasColumnName("PRESERVADESCONTO");
            builder.Property(i => i.CodigoMotivoDesconto).HasColumnName("CODIGOMOTIVODESCONTO");
            builder.Property(i => i.IdPedidoOrigem).HasColumnType("varchar").HasColumnName(nameof(ItemPedidoComplemento.IdPedidoOrigem));
            builder.Property(i => i.CodigoFranquiaEcommerce).HasColumnType("varchar").HasColumnName("CODIGOFRANQUIAECOMMERCE");
            builder.Property(i => i.DescontadoViaRateio).HasPrecision(1, 0).HasColumnName("DESCONTADOVIARATEIO");
            // This is a third boolean mapping, stored as a nullable byte. true becomes 1, and
            // false becomes 0. On read, a null column value is treated as 0, so it gives false,
            // and any nonzero byte gives true.
            builder.Property(i => i.EncomendaExpressa).HasConversion<byte?>(to => to == true ? (byte)1 : (byte)0, 
                from => (from ?? 0) != 0).HasColumnName("ENCOMENDAEXPRESSA");
            // This is the last mapped column, a 15,2 money value like the others, with the column
            // name matching the property name written out as a literal.
            builder.Property(i => i.ValorCashbackTotal).HasPrecision(15, 2).HasColumnName("ValorCashbackTotal");
        }
    }
}
