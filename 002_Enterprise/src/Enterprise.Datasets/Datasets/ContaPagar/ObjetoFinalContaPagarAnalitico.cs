/*
 * Holds one flat row of payable data as a record with settable properties. Instances compare by
 * value across every property, including the internal ones, while the record's ToString lists only
 * the public ones.
 */
using System;

namespace Enterprise.Datasets.ContaPagar
{
    /// <summary>
    /// Two instances are equal when every property value matches. Because the setters are public,
    /// changing a property after an instance is stored in a hash set or used as a dictionary key
    /// changes its hash code.
    /// </summary>
    public record ObjetoFinalContaPagarAnalitico
    {
        public string NumeroDocumento { get; set; }

        public string Descricao { get; set; }

        public string Fornecedor { get; set; }

        public string Filial { get; set; }

        public string CodigoFilial { get; set; }

        public string TpO { get; set; }

        public string LocalPortador { get; set; }

        public string DocDeOrigem { get; set; }

        public DateTime? Emissao { get; set; }

        public DateTime? Chegada { get; set; }

        /// <summary>
        /// Vencimento is the only non-nullable date, so when unset it holds DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime Vencimento { get; set; }

        public DateTime? Programacao { get; set; }

        public DateTime? Pagamento { get; set; }

        /// <summary>
        /// Decimal amounts default to 0 when unassigned, so an unset amount looks the same as a
        /// real zero.
        /// </summary>
        public decimal ValorNominal { get; set; }

        public decimal ValorCreditos { get; set; }

        public decimal ValorAPagar { get; set; }

        public int DiasAtraso { get; set; }

        public string Situacao { get; set; }

        public string Status { get; set; }

        public string TipoDeDocumento { get; set; }

        public decimal ValorEncargos { get; set; }

        public decimal ValorDescontos { get; set; }

        public string Bordero { get; set; }

        public string NumeroBancario { get; set; }

        public string SituacaoCartorio { get; set; }

        public DateTime? DataCartorio { get; set; }

        public DateTime? DataAgendamento { get; set; }

        public decimal ValorEmAberto { get; set; }

        public decimal ValorAPagarEmAberto { get; set; }

        public decimal ValorAVencer { get; set; }

        public decimal ValorVencido { get; set; }

        public decimal ValorPago { get; set; }

        public string ResponsavelAprovacao { get; set; }

        public string FornecedorOrigem { get; set; }

        public string Aprovado { get; set; }

        public string NomeContaContabil1 { get; set; }

        public string NomeContaContabil2 { get; set; }

        public string Grupo1 { get; set; }

        public string Grupo2 { get; set; }

        /// <summary>
        /// These internal properties are hidden outside this assembly but still count in equality,
        /// so rows with identical public values and a different Oid are unequal.
        /// </summary>
        internal int Oid { get; set; }

        internal int OidSituacao { get; set; }

        internal int CodigoSituacaoPrevisao { get; set; }

        internal int OidFilial { get; set; }

        internal int OidTipo { get; set; }
    }
}
