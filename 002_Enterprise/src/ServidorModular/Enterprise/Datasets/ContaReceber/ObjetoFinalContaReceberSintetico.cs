/*
 * Defines one output row of the synthetic receivables report. The public properties are the report
 * columns: document, client, branch, dates and monetary totals. The internal identifiers can be
 * used only inside this assembly. Because it is a record, two rows are equal only when every
 * property matches, internal ones included.
 */
using System;

namespace Enterprise.Datasets.ContaReceber
{
    public record ObjetoFinalContaReceberSintetico
    {
        public string NumeroDocumento { get; set; }
        public string Descricao { get; set; }/// Descricao da conta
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
        /// This date is nullable, so a row with no bordero date holds null, while Emissao and
        /// Vencimento always carry a value.
        /// </summary>
        public DateTime? DataBordero { get; set; }
        public Decimal ValorNominal { get; set; }
        public Decimal ValorCreditos { get; set; }
        public Decimal ValorAReceber { get; set; }
        public Decimal ValorVencido { get; set; }
        public Decimal ValorRecebido { get; set; }
        public Int32 DiasAtraso { get; set; }
        public string Situacao { get; set; }
        public string TipoDeDocumento { get; set; }
        public decimal ValorEncargos { get; set; }
        public decimal ValorDescontos { get; set; }
        public string FoneCliente { get; set; }
        public string Acompanhamento { get; set; }
        public string AutorizanteLimite { get; set; }
        public string AutorizanteAtraso { get; set; }
        public string AutorizanteCredito { get; set; }
        public decimal ValorAReceberEmAberto { get; set; }
        public string Grupo1 { get; set; }
        public string Grupo2 { get; set; }
        /////// Internal
        internal int Oid { get; set; }
        /// <summary>
        /// This and the following internal ids cannot be seen outside the assembly. They still take
        /// part in record equality, so rows that differ only in an id are not equal.
        /// </summary>
        internal int OidSituacao { get; set; }
        internal int CodigoSituacaoPrevisao { get; set; }
        internal int OidFilial { get; set; }
        internal int OidTipo { get; set; }//Oid Tipo de Documento
    }
}
