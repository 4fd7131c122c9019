/*
 * Property-only class tying a Tpo to its accounting setup. It holds integer keys for the credit
 * and debit accounts, their histories, branch, management group, chart of accounts and
 * apportionment, plus PlanoDeContas and Tpo objects.
 */
using System;

namespace Enterprise.Models
{
    public class TpoContabiliza
    {
        public int Oid { get; set; }
        public string ContaGerencial { get; set; }
        public string Desativado { get; set; }
        public string Grupo { get; set; }
        public int ContaACreditoOid { get; set; }
        public int ContaADebitoOid { get; set; }
        public int FilialOid { get; set; }
        /// <summary>
        /// Typed as FonteValor, unlike the other Oid-suffixed members, which are int keys.
        /// </summary>
        public FonteValor FonteValorOid { get; set; }
        public int GrupoGerencialOid { get; set; }
        public int HistoricoCreditoOid { get; set; }
        public int HistoricoDebitoOid { get; set; }
        public int PlanoDeContasOid { get; set; }
        public int RateioASeguirOid { get; set; }
        public int TpoOid { get; set; }
        public PlanoDeContas PlanoDeContas { get; set; }
        public TPO Tpo { get; set; }
    }
}
