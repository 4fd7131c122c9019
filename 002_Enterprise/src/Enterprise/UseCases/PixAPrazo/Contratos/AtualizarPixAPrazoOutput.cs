/*
 * Output record that carries one CobrancaPixAPrazo entity and nothing else.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.PixAPrazo.Contratos
{
    public record AtualizarPixAPrazoOutput
    {
        public CobrancaPixAPrazo CobrancaPix { get; set; }
    }
}
