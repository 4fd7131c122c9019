/*
 * Wraps a single Promocao model as output; the property can only be set during initialization.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.Oferta.Contratos
{
    public record DadosOfertaOutput
    {
        public Promocao Promocao { get; init; }
    }
}
