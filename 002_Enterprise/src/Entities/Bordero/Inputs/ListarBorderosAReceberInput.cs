/*
 * Carries the filters and paging values that ListarBorderosAReceber reads for validation and query
 * building.
 */
using System;

namespace Enterprise.UseCases.Bordero
{
    public record ListarBorderosAReceberInput{
        public int ContaCobrancaOid {get; set;}
        public int TipoCobrancaOid {get; set;}
        /// <summary>
        /// A value above 0 replaces NumeroInicial/NumeroFinal in the query, and validation rejects
        /// combining them.
        /// </summary>
        public int Numero {get; set;}
        public string? Codigo {get; set;}
        public int NumeroInicial {get; set;}
        public int NumeroFinal {get; set;}
        public DateTime? DataBordero {get; set;}
        public DateTime? DataBorderoInicial {get; set;}
        public DateTime? DataBorderoFinal {get; set;}
        public bool ConsiderarPendentes {get; set;}
        public int[]? FilialOid { get; set; }
        public int? NumeroPagina {get; set;}
        public int? TamanhoPagina {get; set;}
        /// <summary>
        /// Read only by the paged query, as an upper bound on B.CRIADOEM.
        /// </summary>
        public DateTime? DataHoraConsulta {get; set;}
    }
}
