/*
 * Optional carrier search filters; null or whitespace fields are ignored by the search.
 */
using Enterprise.Logging;
using Enterprise.Models;

namespace Enterprise.UseCases.Transportadora
{
    public record BuscarTransportadoraInput
    {
        public string Nome { get; set; }
        public string TipoTransportadora { get; set; }
        public string CodTran { get; set; }
    }
}
