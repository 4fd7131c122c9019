/*
 * Holds a list of PixTransacao entries under Pix, with no logic.
 */
namespace Enterprise.UseCases.PixAPrazo.Contratos
{
    public class CobrancaPix
    {
        public List<PixTransacao> Pix { get; set; }
    }
}
