/*
 * Output record that carries one CobrancaPixAPrazo entity and nothing else.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.PixAPrazo.Contratos
{
    public record InserirPixAPrazoOutput
    {
        public CobrancaPixAPrazo CobrancaPix { get; set; }
    }
}
