/*
 * Fiscal-operation totals row on BaseTabela carrying an incoming note's NumeroNota, Serie,
 * OidFornecedor and NumeroOrdem, a CodigoFiscalOperacao and ICMS, IPI and substitution bases,
 * rates and values. Like NotaFiscalEntrada, its DefinirValoresPadrao override runs the base
 * defaults and then lifts OidFornecedor and CodigoNaturezaOperacao to 7 when they are below 7.
 */
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models
{
    public class NotaFiscalEntradaCfo : BaseTabela
    {
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public int OidFornecedor { get; set; }
        public int NumeroOrdem { get; set; }
        public string CodigoFiscalOperacao { get; set; }
        public int? CodigoNaturezaOperacao { get; set; }
        /// <summary>
        /// ICMS bases, rates and values come as five numbered columns each rather than a list, so
        /// totals have to read all five properties by name; these non-nullable decimals start at 0.
        /// </summary>
        public decimal BaseCalculoIcms1 { get; set; }
        public decimal BaseCalculoIcms2 { get; set; }
        public decimal BaseCalculoIcms3 { get; set; }
        public decimal BaseCalculoIcms4 { get; set; }
        public decimal BaseCalculoIcms5 { get; set; }
        public decimal AliquotaIcms1 { get; set; }
        public decimal AliquotaIcms2 { get; set; }
        public decimal AliquotaIcms3 { get; set; }
        public decimal AliquotaIcms4 { get; set; }
        public decimal AliquotaIcms5 { get; set; }
        public decimal ValorIcms1 { get; set; }
        public decimal ValorIcms2 { get; set; }
        public decimal ValorIcms3 { get; set; }
        public decimal ValorIcms4 { get; set; }
        public decimal ValorIcms5 { get; set; }
        public decimal ValorOutrosIcms { get; set; }
        public decimal ValorIsentoIcms { get; set; }
        public decimal BaseCalculoIpi { get; set; }
        public decimal AliquotaIpi { get; set; }
        public decimal ValorIpi { get; set; }
        public decimal ValorOutrosIpi { get; set; }
        public decimal ValorIsentoIpi { get; set; }
        public decimal ValorSubstituicaoTributaria { get; set; }
        public decimal ValorTributacaoDiferida { get; set; }
        public decimal BaseCalculoSubstituicaoTributaria { get; set; }
        /// <summary>
        /// Unlike the amounts above, these observation values are nullable, so null is distinct
        /// from 0.
        /// </summary>
        public decimal? ValorIpiObservacao { get; set; }
        public decimal? BaseCalculoSubstituicaoTributariaObservacao { get; set; }
        public decimal? ValorSubstituicaoTributariaObservacao { get; set; }
        public decimal BaseExcedente { get; set; }
        public int Id { get; set; }
        public decimal? ValorIcmsDiferido { get; set; }
        public decimal? DiferencaBase { get; set; }
        /// <summary>
        /// Only OidFornecedor and CodigoNaturezaOperacao get defaults here; the decimal columns are
        /// not touched by this override.
        /// </summary>
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);
            if(this.OidFornecedor < 7)
            {
                this.OidFornecedor = 7;
            }

            // GetValueOrDefault maps null to 0, so a null code becomes 7 just like 0 or 6, while 8
            // is kept.
            if (this.CodigoNaturezaOperacao.GetValueOrDefault() < 7)
            {
                this.CodigoNaturezaOperacao = 7;
            }
        }
    }
}
