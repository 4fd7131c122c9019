/*
 * Details of a number check. The nullable flags stay null when the response omits them.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public record StatusNumeroInfo
    {
        public bool? isBusiness { get; set; }
        public bool? canReceiveMessage { get; set; }
        public bool? numberExists { get; set; }
        public string status { get; set; }
    }
}
