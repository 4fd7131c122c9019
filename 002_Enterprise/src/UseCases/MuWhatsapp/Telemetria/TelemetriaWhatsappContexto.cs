namespace Enterprise.UseCases.MuWhatsapp.Telemetria;

/// <summary>
/// Contexto de negocio de envio que acompanha a mensagem na telemetria.
/// O remetente (sessao), o tipo (derivado da sessao) e destinatario/resultado sao calculados pelo proprio wrapper.
/// </summary>
public class TelemetriaWhatsappContexto
{
    /// <summary>
    /// When origem is null, the telemetry builder records "WRAPPER" instead.
    /// </summary>
    public string origem { get; set; }
    public string documento { get; set; }
    public string evento { get; set; }
}
