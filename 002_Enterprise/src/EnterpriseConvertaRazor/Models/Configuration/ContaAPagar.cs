/*
 * Payable document entity deriving from DocumentoDeOrigem, holding due, payment, protest, forecast
 * and currency-quote data. It also has oids with matching Item navigations for the bordero group,
 * due type, bearer, payee and origin document. Its only behavior is DefinirClasseOid, which fixes
 * the class oid the base type uses.
 */
using System;

namespace Enterprise.Models
{
    public class ContaAPagar : DocumentoDeOrigem
    {
        public int DocumentoDeOrigemAPagarOid { get; set; }
        public string CodigoInterno { get; set; }
        public int GrupoDeBorderoOid { get; set; }
        public int TipoDeVencimentoOid { get; set; }
        public int PortadorOid { get; set; }
        public SituacaoProtesto? SituacaoProtesto { get; set; }
        public SituacaoPrevisao? SituacaoPrevisao { get; set; }
        public decimal? CreditoAcumulado { get; set; }
        public DateTime? CotacaoData { get; set; }
        public decimal? CotacaoDaMoeda2 { get; set; }
        public DateTime? LimiteCartorio { get; set; }
        public DateTime? Pagamento { get; set; }
        public DateTime? Vencimento { get; set; }
        public bool? Autorizado { get; set; }
        /// <summary>
        /// ValorBase is non-nullable, so an unset value reads as 0 instead of null.
        /// </summary>
        public decimal ValorBase { get; set; }
        public int FavorecidoOid { get; set; }
        public Item GrupoDeBordero { get; set; }
        public Item TipoDeVencimento { get; set; }
        public Item Portador { get; set; }
        public Item Favorecido { get; set; }
        public Item DocumentoDeOrigemAPagar { get; set; }

        protected override void DefinirClasseOid()
        {
            // Classe "Conta a Pagar" (CID 143), a mesma que os cadastros de contas a pagar consultam.
            ClasseOid = 143;
        }
    }
}
