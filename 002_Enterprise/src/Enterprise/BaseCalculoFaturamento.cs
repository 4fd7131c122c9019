/*
 * Data holder with no behaviour for tax-base settings used in billing, keyed by Id through the Key
 * attribute. Fields come in pairs for contribuinte and não contribuinte: bases, rates, CFOP and
 * message code. There are also ICMS ST credit and debit rates and bases, origin and destination
 * state, an FCP percentage, a desoneração flag and reason, a benefit code and a CEST code. Most
 * numeric and flag fields are nullable, so an absent value is null rather than zero.
 */
using System.ComponentModel.DataAnnotations;

namespace Enterprise.Models
{
    public class BaseCalculoFaturamento
    {
        [Key]
        public int Id { get; set; }
        public string CodigoProduto { get; set; }
        public decimal? BaseContribuinte { get; set; }
        public decimal? BaseNaoContribuinte { get; set; }
        public string CodigoMensagem { get; set; }
        public decimal? AliquotaContribuinte { get; set; }
        public decimal? AliquotaNaoContribuinte { get; set; }
        public decimal? PercentualSubstituicaoTributaria { get; set; }
        public string EstadoOrigem { get; set; }
        public string EstadoDestino { get; set; }
        public string BaseCalculoProduto { get; set; }
        /// <summary>
        /// Unlike the other flags this is a plain bool, so an unset value reads as false, not null.
        /// </summary>
        public bool AliquotaProduto { get; set; }
        public string TpO { get; set; }
        public string CFOP { get; set; }
        public int? ClassificacaoClienteOid { get; set; }       
        public string TipoCliente { get; set; }
        public decimal? PercentualBaseDespesas { get; set; }
        public string CodigoClassificacaoFiscal { get; set; }
        public string CFOPNaoContribuinte { get; set; }       
        public string CodigoMensagemNaoContribuinte { get; set; }
        public string TipoSubstituicaoVenda { get; set; }
        public string Filial { get; set; }
        public decimal? AliquotaCreditoICMSST { get; set; }
        public decimal? AliquotaDebitoICMSST { get; set; }
        public bool? DiferencialAliquotaST { get; set; }
        public string TipoTributacao { get; set; }
        public bool? DesconsiderarICMSProprioValorST { get; set; }
        public bool? CargaTributariaMedia { get; set; }
        public decimal? BaseCreditoICMSST { get; set; }
        public decimal? BaseDebitoICMSST { get; set; }
        public bool? ManterBasePadraoReducao { get; set; }
        public bool? AliquotaEstado { get; set; }
        public bool? BaseCheiaDIFAL { get; set; }
        public decimal? PercentualFCP { get; set; }
        public string OptanteSimples { get; set; }
        public bool? DesoneracaoICMS { get; set; }
        public string MotivoDesoneracaoICMS { get; set; }
        public string CodigoBeneficio { get; set; }
        public decimal? CargaLiquida { get; set; }
        public string CodigoCEST { get; set; }
        public string Finalidade { get; set; }
        public string Observacao { get; set; }
    }
}
