/*
 * Result of recording a history entry, with a flag that it was written.
 */
namespace Enterprise.UseCases.EventoNFe;

public partial class GravarHistoricoEventoNFe
{
    public record Output
    {
        public bool Gravou { get; set; }
    }
}
