/*
 * Maps the SenhaLiberacao entity onto the SENHVENCAD table for Entity Framework Core by pairing
 * each entity property with a column name and a varchar column type. Configure receives the entity
 * builder, sets the table and a one-column primary key, and then lists one Property call for each
 * mapped member. There is no shared state and no logic beyond the mapping, so the only rule to
 * keep is that every column name here matches the one in the database.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Implements IEntityTypeConfiguration so that EF Core applies this mapping when the
    /// configuration is registered with a DbContext during model building. Without that
    /// registration none of these column names take effect, and EF Core falls back to its
    /// conventions for table and column names.
    /// </summary>
    public class SenhaLiberacaoConfiguration : IEntityTypeConfiguration<SenhaLiberacao>
    {
        /// <summary>
        /// Called once per model build rather than per query, so changes here alter how every
        /// SenhaLiberacao row is read and written. The calls only record metadata on the builder
        /// and do not touch the database.
        /// </summary>
        public void Configure(EntityTypeBuilder<SenhaLiberacao> builder)
        {
            // ToTable returns the same entity builder, which is why HasKey can be chained onto it.
            // The key is declared as an anonymous object holding only CodigoSenha, so the primary
            // key is that single column. Adding another member to the anonymous object would make
            // the key composite and change identity tracking for every loaded row.
            builder.ToTable("SENHVENCAD")
                .HasKey(a => new { a.CodigoSenha });
            // Because CodigoSenha is the key, EF Core uses its value to track instances in the
            // context. Two rows with the same CODSEN could not both be tracked, and changing this
            // value on a tracked entity is not allowed.
            builder.Property(a => a.CodigoSenha).HasColumnName("CODSEN").HasColumnType("varchar");
            // From here on each line follows the same pattern: the lambda picks the property,
            // HasColumnName gives the exact column in SENHVENCAD, and HasColumnType sets the store
            // type string. Property names and column names are unrelated, so renaming a C#
            // property needs no change in the database, but the string given to HasColumnName must
            // stay as written.
            builder.Property(a => a.Nome).HasColumnName("NOMEAUT").HasColumnType("varchar");
            builder.Property(a => a.Cargo).HasColumnName("CARGO").HasColumnType("varchar");
            builder.Property(a => a.Senha).HasColumnName("SENHA").HasColumnType("varchar");
            // Most of the remaining columns share a Lib prefix, yet each property is listed
            // separately. A property missing from this list would still be mapped by EF Core
            // convention, but to a column named after the property itself, which does not match
            // these columns.
            builder.Property(a => a.AlterarLimiteCredito).HasColumnName("LibAltLC").HasColumnType("varchar");
            builder.Property(a => a.CreditoClienteBloqueado).HasColumnName("LibBloq").HasColumnType("varchar");
            builder.Property(a => a.CreditoAcimaLimite).HasColumnName("LibLimi").HasColumnType("varchar");
            builder.Property(a => a.VendaClienteEmAtraso).HasColumnName("LibAtra").HasColumnType("varchar");
            builder.Property(a => a.VendaCheckOutClienteBloqueado).HasColumnName("LibBloq1").HasColumnType("varchar");
            builder.Property(a => a.QuantidadeMaiorQueDisponivel).HasColumnName("LibQuant").HasColumnType("varchar");
            builder.Property(a => a.ChequeAcimaDoLimite).HasColumnName("LibCheq").HasColumnType("varchar");
            builder.Property(a => a.DescontoAcimaDoLimite).HasColumnName("LibDesc").HasColumnType("varchar");
            builder.Property(a => a.FormaDePagamento).HasColumnName("LibForm").HasColumnType("varchar");
            builder.Property(a => a.CancelamentoECF).HasColumnName("LibCanIF").HasColumnType("varchar");
            builder.Property(a => a.NegociacaoDeCompra).HasColumnName("LibNegCompra").HasColumnType("varchar");
            builder.Property(a => a.TipoCredito).HasColumnName("LibTipCred").HasColumnType("varchar");
            builder.Property(a => a.NotaManualCheckout).HasColumnName("LibEmisNF").HasColumnType("varchar");
            builder.Property(a => a.ManutencaoNotasRetroativas).HasColumnName("LibNFRetro").HasColumnType("varchar");
            builder.Property(a => a.ClienteComOrcamentoAberto).HasColumnName("LibOrcAb").HasColumnType("varchar");
            builder.Property(a => a.ClienteOutroVendedor).HasColumnName("LibCliVen").HasColumnType("varchar");
            builder.Property(a => a.TaxaDeRevenda).HasColumnName("LibTxReven").HasColumnType("varchar");
            builder.Property(a => a.ConsultaMarkupOrcamento).HasColumnName("LibConsMg").HasColumnType("varchar");
            builder.Property(a => a.ConsultaIndividualAreaVenda).HasColumnName("LibCon").HasColumnType("varchar");
            builder.Property(a => a.AlterarPreco).HasColumnName("LibAlter").HasColumnType("varchar");
            builder.Property(a => a.RemarcacaoCusto).HasColumnName("LibCusto").HasColumnType("varchar");
            builder.Property(a => a.TrocarItemConjuntoMontagem).HasColumnName("LibTrocaItem").HasColumnType("varchar");
            builder.Property(a => a.OrcamentoSemEstoque).HasColumnName("LibEspEst").HasColumnType("varchar");
            builder.Property(a => a.CancelarOrcamentoInterno).HasColumnName("LibOrcInt").HasColumnType("varchar");
            builder.Property(a => a.TipoDocumentoCliente).HasColumnName("LibTipoDocCli").HasColumnType("varchar");
            builder.Property(a => a.SalvarOrcamentoOutroVendedor).HasColumnName("LibOrcOutrVen").HasColumnType("varchar");
            builder.Property(a => a.OperacoesGeraisECF).HasColumnName("LibECF").HasColumnType("varchar");
            builder.Property(a => a.MontagemSemRecebimento).HasColumnName("LibMontagem").HasColumnType("varchar");
            builder.Property(a => a.DocumentoAcimaPrazoMedio).HasColumnName("LibDocto").HasColumnType("varchar");
            builder.Property(a => a.AlterarImpressaoRelatorio).HasColumnName("LibAlteraConfigRelatorio").HasColumnType("varchar");
            builder.Property(a => a.AlterarPrazoGarantiaProduto).HasColumnName("LibAltGarant").HasColumnType("varchar");
            builder.Property(a => a.OperacaoDeInventario).HasColumnName("LibInventario").HasColumnType("varchar");
            builder.Property(a => a.EntregaSemPrevisao).HasColumnName("LibOrcEntPost").HasColumnType("varchar");
            builder.Property(a => a.JurosDeRecebimentoEmAtraso).HasColumnName("LibJuros").HasColumnType("varchar");
            builder.Property(a => a.SolicitacaoManutencaoReserva).HasColumnName("LibManterReserva").HasColumnType("varchar");
            // This column name is written entirely in upper case, unlike its neighbours. It is
            // kept exactly as given, so any change to its casing must follow the database's own
            // name for the column.
            builder.Property(a => a.CancelamentoNF).HasColumnName("LIBCANCELAMENTONF").HasColumnType("varchar");
            builder.Property(a => a.DevolucaoClientesContribuintes).HasColumnName("LibNFDevolucao").HasColumnType("varchar");
            builder.Property(a => a.AlteracaoDadosDevolucaoVenda).HasColumnName("LibAltLivroDev").HasColumnType("varchar");
            builder.Property(a => a.ValorFreteInferior).HasColumnName("LibFreteInferior").HasColumnType("varchar");
            builder.Property(a => a.RecebimentoEntrega).HasColumnName("LibRE").HasColumnType("varchar");
            builder.Property(a => a.ReexportarPedidoCompra).HasColumnName("LibExportaPedido").HasColumnType("varchar");
            builder.Property(a => a.SimplesRemessa).HasColumnName("LibSimplesRemessa").HasColumnType("varchar");
            builder.Property(a => a.NumeroDeSerieNaoCadastrado).HasColumnName("LibNumSerie").HasColumnType("varchar");
            builder.Property(a => a.ConcederCreditoRMA).HasColumnName("LibCreditoRMA").HasColumnType("varchar");
            builder.Property(a => a.AlterarCreditoRMA).HasColumnName("LibAltCredRMA").HasColumnType("varchar");
            builder.Property(a => a.ProdutoSemReserva).HasColumnName("LibFatReserv").HasColumnType("varchar");
            builder.Property(a => a.AlterarLoteReservado).HasColumnName("LibLoteReservado").HasColumnType("varchar");
            builder.Property(a => a.VendaFuturaComPagamentoDevolucao).HasColumnName("LibVenFutDocDev").HasColumnType("varchar");
            builder.Property(a => a.RetiradaFilialNaoPreferencial).HasColumnName("LibFilialPreferencial").HasColumnType("varchar");
            builder.Property(a => a.EntradaNotaComDivergencia).HasColumnName("LibNotaDiverg").HasColumnType("varchar");
            builder.Property(a => a.OrcamentoComDescontoAcima).HasColumnName("LibOrcDesconto").HasColumnType("varchar");
            builder.Property(a => a.DevolucaoTinta).HasColumnName("LibDevolucaoTinta").HasColumnType("varchar");
            builder.Property(a => a.ConsumidorFinal).HasColumnName("LibConsumFinal").HasColumnType("varchar");
            // This column name starts with a lower-case letter, unlike the Lib columns around it.
            // It is copied as written in the same way as the others.
            builder.Property(a => a.ConferenciaParcialColetor).HasColumnName("libConfParcialColetor").HasColumnType("varchar");
            builder.Property(a => a.PersonalizarFormulaTinta).HasColumnName("LibPersonalizacaoTinta").HasColumnType("varchar");
            builder.Property(a => a.OrcamentoSemEnderecoCobranca).HasColumnName("LibOrcSemEndCob").HasColumnType("varchar");
            builder.Property(a => a.VendaSemLote).HasColumnName("LibVendaSemLote").HasColumnType("varchar");
            builder.Property(a => a.AlterarPrecoOferta).HasColumnName("LibAlteraPrecoOferta").HasColumnType("varchar");
            builder.Property(a => a.OutroLocalOrcamento).HasColumnName("LibAltOutroLocal").HasColumnType("varchar");
            builder.Property(a => a.ClienteAutorizado).HasColumnName("LibPessoaAuto").HasColumnType("varchar");
            builder.Property(a => a.DescontoContaAReceberVencido).HasColumnName("LibDesctoRectoVencido").HasColumnType("varchar");
            builder.Property(a => a.FormaPagtoContaCorrente).HasColumnName("LibFormadePagarCtaCorrente").HasColumnType("varchar");
            builder.Property(a => a.RefazerRecebimentoTEF).HasColumnName("LibRefazerRecebimentoTef").HasColumnType("varchar");
            builder.Property(a => a.AlterarFreteOrcamento).HasColumnName("LibAltFrete").HasColumnType("varchar");
            builder.Property(a => a.AlterarValorAcrescimo).HasColumnName("LibAlterarAcrescimo").HasColumnType("varchar");
            // This column uses the prefix Libera rather than Lib. The name string has to match the
            // database column exactly, so it must not be brought into line with the other
            // prefixes.
            builder.Property(a => a.SimularPesquisaOrcamento).HasColumnName("LiberaSimulacaoPesquisaOrc").HasColumnType("varchar");
            builder.Property(a => a.AcessoRentabilidade).HasColumnName("LibAcessoRentabilidade").HasColumnType("varchar");
            builder.Property(a => a.LimitetoleranciaCredito).HasColumnName("LibLimiteTolCredito").HasColumnType("varchar");
            builder.Property(a => a.AlterarTipoEntregaNoCaixa).HasColumnName("LibAlteracaoTipoEntregaNoCaixa").HasColumnType("varchar");
            builder.Property(a => a.ValorParcelaMinimaMenor).HasColumnName("LibParcelaMinima").HasColumnType("varchar");
            builder.Property(a => a.FaturamentoDiretoCliente).HasColumnName("LibFatDiretoCliente").HasColumnType("varchar");
            builder.Property(a => a.FaturamentoTrasnferencia).HasColumnName("LibFatTransferencia").HasColumnType("varchar");
            builder.Property(a => a.AlterarAvaliacaoQualidadeFornecedor).HasColumnName("LibAltQualidFornec").HasColumnType("varchar");
            builder.Property(a => a.ReimprimirMapaDeCarga).HasColumnName("LibReimpMapaCarga").HasColumnType("varchar");
            builder.Property(a => a.RemontarCarga).HasColumnName("LibRemontagemDeCarga").HasColumnType("varchar");
            // This is the last mapped property. A new column is added by appending another line in
            // the same form, with both HasColumnName and HasColumnType, so that it does not fall
            // back to the convention-based column name.
            builder.Property(a => a.OperacaoCaixa).HasColumnName("LibOperacaoCaixa").HasColumnType("varchar");
        }
    }
}
