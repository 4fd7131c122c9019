/*
 * Read side of WhatsApp telemetry. It provides persisted summaries keyed by session as of
 * agoraUtc, and a send list that takes a limite plus optional session, type and date filters.
 */
namespace Enterprise.UseCases.MuWhatsapp.Telemetria;

public interface IWhatsappMessagesTelemetryReadSink
{
    IReadOnlyDictionary<string, ResumoTelemetriaSessaoWhatsapp> ObterResumoPersistido(
        IEnumerable<string> sessoes,
        DateTime agoraUtc);

    IReadOnlyList<MensagemWhatsappHistoricoOutput> ListarEnvios(
        int limite,
        string? sessao,
        string? tipoSessao,
        DateTime? desde,
        DateTime? ate);
}
