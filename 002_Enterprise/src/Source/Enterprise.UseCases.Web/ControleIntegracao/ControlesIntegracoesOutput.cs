/*
 * One integration control entry, pairing keys with operation, integration and status details. It
 * also carries the dates, error type, notes and related order, load or invoice numbers.
 */
using System;

namespace Enterprise.UseCases.ControleIntegracao
{
    public record ControlesIntegracoesOutput
    {
        public string ChavePrimaria { get; set; }
        public string ChavePrimariaRelacionada { get; set; }
        public int OidOperacao { get; set; }
        public string DescricaoOperacao { get; set; }
        public int OidIntegracao { get; set; }
        public string DescricaoIntegracao { get; set; }
        public int OidStatus { get; set; }
        public string DescricaoStatus { get; set; }
        public DateTime DataOperacao { get; set; }
        public DateTime DataStatus { get; set; }
        public int IdTipoErro { get; set; }
        public string Observacao { get; set; }
        /// <summary>
        /// Nullable, so entries with no related order, load or control number can carry null.
        /// NumeroNota is a string instead.
        /// </summary>
        public int? NumeroPedido { get; set; }
        public int? NumeroCarga { get; set; }
        public int? NumeroOrdem { get; set; }
        public string NumeroNota { get; set; }
    }
}
