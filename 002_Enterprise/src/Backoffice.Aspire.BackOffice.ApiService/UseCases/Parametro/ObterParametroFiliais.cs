/*
 * Defines the result shape for one parameter's internal name and a list of details, each pairing
 * an integer OID and a code with the parameter's value as a string.
 */
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.NucleoComercial;

namespace Enterprise.UseCases.Parametro
{
    public record ObterParametroFiliaisOutput
    {
        public string? NomeInterno { get; set; }

        /// <summary>
        /// Null until something fills it.
        /// </summary>
        public List<ObterParametroFiliaisOutputDetalhe>? Filiais { get; set; }
    }

    public record ObterParametroFiliaisOutputDetalhe
    {
        public int FilialOid { get; set; }

        public string? FilialCodigo { get; set; }

        public string? ValorParametro { get; set; }
    }
}
