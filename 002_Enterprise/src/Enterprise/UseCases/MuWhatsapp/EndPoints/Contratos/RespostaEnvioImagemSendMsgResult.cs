/*
 * Holds the messageSendResult text nested in an image-send response item.
 */
namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public record SendMsgResult
    {
        public string messageSendResult { get; set; }
    }
}
