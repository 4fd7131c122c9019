/*
 * Entity for one log row of the online average-cost recalculation, tied to a branch, an entry note
 * (order, number, series, supplier, NFe key) and a product, with timestamps, history and flags. It
 * has only properties and a Produto navigation, with no behavior.
 */
using System;

namespace Enterprise.Models
{
    public class LogRecalculoCustoMedioOnline
    {
        public int Id { get; set; }
        public string CodigoFilial { get; set; }
        public int? NumeroOrdem { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public int? OidFornecedor { get; set; }
        public DateTime? Data { get; set; }
        public DateTime? CriadoEm { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public string CodigoProduto { get; set; }
        public decimal? QuantidadeProduto { get; set; }
        /// <summary>
        /// CustoDaEntrada is held as text, so any arithmetic must parse it first.
        /// </summary>
        public string CustoDaEntrada { get; set; }
        public string Tipo { get; set; }
        public string ChaveNFe { get; set; }
        public DateTime? DataHoraProcessamentoCustoMedio { get; set; }
        public string Historico { get; set; }
        public int? UsuarioOid { get; set; }
        public int? TipoRecalculo { get; set; }
        public bool InclusaoManual { get; set; }
        public Produto Produto { get; set; }
    }
}
