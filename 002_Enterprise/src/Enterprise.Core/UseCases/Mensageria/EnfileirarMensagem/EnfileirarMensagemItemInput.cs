using Newtonsoft.Json.Linq;

namespace Enterprise.UseCases.Mensageria
{
    /// <summary>
    /// One item to enqueue. The context is kept as a raw JSON token rather than a typed class, so
    /// its shape is not checked here.
    /// </summary>
    public class EnfileirarMensagemItemInput
    {
        /// <summary>
        /// Nome interno do evento conforme cadastro de eventos.
        /// </summary>
        public string NomeInternoEvento { get; set; }

        /// <summary>
        /// JSON completo do contexto (será serializado):
        /// Contém os dados da operação que originaram o evento inicial, bem como a lista de canais com suas
        /// configurações (criptografadas)
        /// Vide formato em RequisitarProcessamentoEvento
        /// </summary>
        public JToken ContextoOperacao { get; set; }
    }
}
