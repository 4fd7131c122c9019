/*
 * Stores the extended per-item data of an outgoing invoice line. This covers PIS and COFINS
 * groups, commission percentages, cost figures, ICMS substitution, Simples Nacional, FCP and
 * cashback values. Most numbers are nullable decimals, so a missing value stays null. A few, such
 * as CreditoICMSRessarcimento, CUSTOPONDERADO and DescontoICMSSuframa, are non-nullable and read 0
 * when never set. The default-value hook touches only the two CST strings.
 */
using Enterprise.Web;

namespace Enterprise.Models
{
    public class ItemNotaFiscalSaidaComplemento : BaseTabela
    {
        /// <summary>
        /// NumeroOrdem and Item share their names with fields on ItemNotaFiscalSaida, but nothing
        /// in this class ties them together. Pairing a complement with its line therefore depends
        /// on both holding the same values.
        /// </summary>
        public int NumeroOrdem { get; set; }
        public string? Item { get; set; }
        /// <summary>
        /// The offer-related fields (OfertaOid, ProdutoEmOferta, ComissaoOferta, DESCONTOOFERTA)
        /// are spread across the class and all of them are nullable. An item with no offer data can
        /// leave each one null.
        /// </summary>
        public int? OfertaOid { get; set; }
        public decimal PisBaseCalculo { get; set; }
        public decimal Pis { get; set; }
        public decimal PisValor { get; set; }
        public string? PisCst { get; set; }
        public decimal CofinsBaseCalculo { get; set; }
        public decimal Cofins { get; set; }
        public decimal CofinsValor { get; set; }
        public string? CofinsCst { get; set; }
        public string? CodigoMensagemIPI { get; set; }
        public decimal? ComissaoFuncionario { get; set; }
        public int? FuncionarioOID { get; set; }
        public decimal? PesoFinal { get; set; }
        public decimal? PesoInicial { get; set; }
        public decimal? MarkupRealVenda { get; set; }
        public int? PesquisaPrecoOID { get; set; }
        public decimal? PercentualBonificacao { get; set; }
        public decimal? PercentualComissaoVendaExterna { get; set; }
        public decimal? PercentualComissaoVendaInterna { get; set; }
        public decimal? PercentualCustoFinanceiro { get; set; }
        public int? ProdutoEmOferta { get; set; }
        public decimal? ValorCustoFrete { get; set; }
        public decimal? ValorCustoReal { get; set; }
        /// <summary>
        /// These four fields are non-nullable, so a new instance holds 0 in each. A stored 0 cannot
        /// be told apart from a value that was never filled in.
        /// </summary>
        public decimal CreditoICMSRessarcimento { get; set; }
        public int ClienteCentroDeCustoID { get; set; }
        public decimal SaldoSubstitutoTributario { get; set; }
        public decimal SubstituicaoTributariaRessarcimento { get; set; }
        public string? CodigoDeposito { get; set; }
        public string? ItemNfGerada { get; set; }
        public int? NumeroOrdemNfGerada { get; set; }
        public decimal? CustoVenda { get; set; }
        public decimal? CofinsMedio { get; set; }
        public decimal? PisMedio { get; set; }
        public decimal? SubstituicaoTributariaMedia { get; set; }
        public string? CodigoVendedor { get; set; }
        public decimal? CustoReal { get; set; }
        public string? DepositoTransferencia { get; set; }
        public decimal? Juros { get; set; }
        public int? NumeroPedidoAutomatico { get; set; }
        public string? ReducaoPISCofins { get; set; }
        public decimal? BaseTributacao { get; set; }
        public decimal? AliquotaICMSSimplesNacional { get; set; }
        public decimal? ValorICMSSimplesNacional { get; set; }
        public string? CSOSimplesNAcional { get; set; }
        public decimal? BaseSTUltimaEntrada { get; set; }
        public decimal? ValorSTUltimaEntrada { get; set; }
        public decimal? AliquotaICMSSubstituicaoTributaria { get; set; }
        public decimal? BaseICMSSubstituicaoTributaria { get; set; }
        public string? DepositoOutraFilial { get; set; }
        public decimal? PrecoVendaOriginal { get; set; }
        public decimal? ComissaoOferta { get; set; }
        /// <summary>
        /// CargaTributariaMedia is a string rather than a decimal like the neighbouring average
        /// fields, so any arithmetic on it needs parsing first.
        /// </summary>
        public string? CargaTributariaMedia { get; set; }
        public string? InformacoesSuporte { get; set; }
        public decimal? ValorUnitarioIPISemDesconto { get; set; }
        public decimal? AliquotaIPISemDesconto { get; set; }
        public decimal? BaseCalculoICMS { get; set; }
        public decimal? ObservacaoBaseSubstituicaoTributaria { get; set; }
        public decimal? ObservacaoValorIPI { get; set; }
        public decimal? ObservacaoSubstituicaoTributaria { get; set; }
        public decimal? ValorAcrescimo { get; set; }
        public decimal? ValorDesconto { get; set; }
        public decimal? ValorDespesaInclusa { get; set; }
        public decimal? ValorICMS { get; set; }
        public decimal DescontoICMSSuframa { get; set; }
        /// <summary>
        /// Upper-case and abbreviated names such as NFCI, FCI_NUMORDORIGEM, CENQIPI and CM_PIS are
        /// kept exactly as written. Renaming them changes the property names that other code refers
        /// to.
        /// </summary>
        public string? NFCI { get; set; }
        public int? FCI_NUMORDORIGEM { get; set; }
        public string? FCI_RITEMORIGEM { get; set; }
        public string? CENQIPI { get; set; }
        public decimal? ValorFrete { get; set; }
        public decimal? ValorSeguro { get; set; }
        public string? CM_PIS { get; set; }
        public string? CM_COFINS { get; set; }
        public decimal? ValorICMSDesonerado { get; set; }
        public string? MotDesICMS { get; set; }
        public decimal? PercentualFCP { get; set; }
        public decimal? ValorFCP { get; set; }
        public decimal? RE_ALIQICMS { get; set; }
        public decimal? RE_VALORICMS { get; set; }
        public decimal? VALORDESCONTOPISCOFINS { get; set; }
        public decimal? VALORDESCONTOICMS { get; set; }
        public decimal? pBCEfet { get; set; }
        public decimal? vBCEfet { get; set; }
        public decimal? pICMSEfet { get; set; }
        public decimal? vICMSEfet { get; set; }
        public decimal? VICMSDESONINF { get; set; }
        public decimal? PISPRECO { get; set; }
        public decimal? COFINSPRECO { get; set; }
        public string? cBENEF { get; set; }
        public DateTime? DataAtualizacaoCusto { get; set; }
        public decimal? ICMSOPMEDIO { get; set; }
        public string? ICMSIPI { get; set; }
        /// <summary>
        /// CUSTOPONDERADO is the only non-nullable decimal from ValorICMSDesonerado down to the end
        /// of the class. It starts at 0, while all its neighbours start at null.
        /// </summary>
        public decimal CUSTOPONDERADO { get; set; }
        public decimal? DESCONTOOFERTA { get; set; }
        public decimal? pDIF { get; set; }
        public decimal? vICMSDif { get; set; }
        public decimal? CUSTOBASEICMS { get; set; }
        public decimal? DIFERENCABASE { get; set; }
        public decimal? BASEEXCEDENTE { get; set; }
        public decimal? SituacaoConferencia { get; set; }
        public decimal? BASESTMEDIA { get; set; }
        public decimal? ValorCashbackTotal { get; set; }

        /// <summary>
        /// Applies the base defaults, then swaps a null PisCst or CofinsCst for an empty string
        /// without trimming. Every other string, including CodigoMensagemIPI and
        /// CSOSimplesNAcional, can still be null after this runs.
        /// </summary>
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, Enterprise.DB.EnterpriseDBContext? dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);

            this.PisCst = this.PisCst == null ? "" : this.PisCst;
            this.CofinsCst = this.CofinsCst == null ? "" : this.CofinsCst;
        }
    }
}
