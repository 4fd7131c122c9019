/*
 * One image-send response item: the ack, the id and the nested SendMsgResult.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public record RespostaEnvioImagemItem
    {
        public int ack { get; set; }
        public string id { get; set; }
        public SendMsgResult sendMsgResult { get; set; }
    }
}
