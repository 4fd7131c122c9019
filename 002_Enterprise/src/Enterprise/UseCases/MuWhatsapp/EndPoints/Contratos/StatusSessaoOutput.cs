/*
 * Basic session status: a boolean flag and an accompanying message.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public record StatusSessaoOutput
    {
        public bool status { get; set; }
        public string message { get; set; }
    }
}
