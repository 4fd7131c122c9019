/*
 * Fixed-asset movement row tying a CodigoPatrimonio to plan, account, management plan and
 * cost-centre oids, with launch date, document, order number, history, write-off type and a
 * MovimentoContabilOid. An optional CiapOid sits beside a ControleCreditoIcmsAtivoPermanente
 * reference, and nothing in this class keeps the two in step.
 */
using Enterprise.DB;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using System;

namespace Enterprise.Models
{
    public class MovimentacaoAtivoFixo
    {
        public int PlanoContaOid { get; set; }
        public int NumeroContaOid { get; set; }
        public string CodigoPatrimonio { get; set; }
        public string CodigoOperacao { get; set; }
        public DateTime? DataLancamento { get; set; }
        public int PlanoGerencialOid { get; set; }
        public int CentroCustoOid { get; set; }
        public string TipoLancamento { get; set; }
        public string NumeroDocumento { get; set; }
        public int NumeroOrdem { get; set; }
        /// <summary>
        /// All five amounts are nullable; adding them directly yields null if any one is null (100
        /// + null is null), while summing their GetValueOrDefault values gives 100.
        /// </summary>
        public decimal? ValorLancamento1 { get; set; }
        public decimal? ValorLancamento2 { get; set; }
        public decimal? ValorLancamento3 { get; set; }
        public decimal? ValorLancamento4 { get; set; }
        public decimal? ValorLancamento5 { get; set; }
        public string CodigoFilial { get; set; }
        public string Historico { get; set; }
        public int ControlePatrimonio { get; set; }
        public string TipoBaixa { get; set; }
        public int MovimentoContabilOid { get; set; }
        public int Id { get; set; }
        public int? CiapOid { get; set; }
        public ControleCreditoIcmsAtivoPermanente ControleCreditoIcmsAtivoPermanente { get; set; }
    }
}
