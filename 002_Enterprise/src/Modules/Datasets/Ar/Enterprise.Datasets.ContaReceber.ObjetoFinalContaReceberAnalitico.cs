/*
 * Holds one flat row of receivable data as a record with settable properties: text fields, dates,
 * decimal amounts, a day count and two grouping strings, plus internal integer keys. Being a
 * record, two instances are equal only when every property matches, the internal ones included,
 * while its generated ToString lists only the public ones.
 */
using System;

namespace Enterprise.Datasets.ContaReceber
{
    public record ObjetoFinalContaReceberAnalitico
    {
        public string NumeroDocumento { get; set; }
        public string Descricao { get; set; }
        public string Cliente { get; set; }
        public string Filial { get; set; }
        public string CodigoFilial { get; set; }
        public string LocalPortador { get; set; }
        public string TpO { get; set; }
        public string Vendedor { get; set; }
        public string DocDeOrigem { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime Vencimento { get; set; }
        /// <summary>
        /// This date, Pagamento and DataCartorio may stay null, unlike Emissao and Vencimento,
        /// which hold DateTime.MinValue when never set.
        /// </summary>
        public DateTime? Programacao { get; set; }
        public DateTime? Pagamento { get; set; }
        /// <summary>
        /// Amounts are decimal, so sums and differences of them keep exact base-10 cents.
        /// </summary>
        public decimal ValorNominal { get; set; }
        public decimal ValorCreditos { get; set; }
        public decimal ValorAReceber { get; set; }
        public int DiasAtraso { get; set; }
        public string Situacao { get; set; }
        public string Status { get; set; }
        public string TipoDeDocumento { get; set; }
        public decimal ValorEncargos { get; set; }
        public decimal ValorDescontos { get; set; }
        public decimal ValorTarifas { get; set; }
        public decimal ValorCustasCartorio { get; set; }
        public string FoneCliente { get; set; }
        public string NumeroBancario { get; set; }
        public string TipoDeCobranca { get; set; }
        public string SituacaoCartorio { get; set; }
        public DateTime? DataCartorio { get; set; }
        public decimal ValorEmAberto { get; set; }
        public decimal ValorAReceberEmAberto { get; set; }
        public decimal ValorAVencer { get; set; }
        public decimal ValorVencido { get; set; }
        public decimal ValorRecebido { get; set; }
        public string Grupo1 { get; set; }
        public string Grupo2 { get; set; }

        /// <summary>
        /// These keys can be read or set only inside this assembly.
        /// </summary>
        internal int Oid { get; set; }
        internal int OidSituacao { get; set; }
        internal int CodigoSituacaoPrevisao { get; set; }
        internal int OidFilial { get; set; }
        internal int OidTipo { get; set; }
    }
}
