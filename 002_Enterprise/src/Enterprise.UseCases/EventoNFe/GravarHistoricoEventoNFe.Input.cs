/*
 * Carries the data for recording one history entry of an electronic invoice event: the event, the
 * user, status and inconsistency codes, the text and the operation.
 */
namespace Enterprise.UseCases.EventoNFe;

public partial class GravarHistoricoEventoNFe
{
    public record Input
    {
        public int EventoId { get; set; }
        public int UsuarioOid { get; set; }
        public string CodigoStatus { get; set; }
        public string CodigoMensagemInconsistencia { get; set; }
        public string Historico { get; set; }
        public OperacaoEventoNFe Operacao { get; set; }
    }
}
