#nullable disable
namespace Enterprise.UseCases.Contratos
{
    /// <summary>
    /// Contrato que representa status de envio de mensagem Whatsapp.
    /// </summary>
    public record statusEnvioMensagemWhatsappInput
    {
        /// <summary>
        /// Both fields may be null, since nullable annotations are disabled here.
        /// </summary>
        public string status { get; set; }
        public string mensagemErro { get; set; }
    }
}
