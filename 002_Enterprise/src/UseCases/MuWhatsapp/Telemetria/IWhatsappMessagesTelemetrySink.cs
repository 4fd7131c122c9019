/*
 * Write side of WhatsApp telemetry: a configuration flag, a TTL in days, initialization and batch
 * writes of messages.
 */
namespace Enterprise.UseCases.MuWhatsapp.Telemetria;

public interface IWhatsappMessagesTelemetrySink
{
    bool Configurada { get; }

    int TtlDias { get; }

    void Inicializar();

    void Gravar(IEnumerable<MensagemWhatsappTelemetria> mensagens);
}
