/*
 * Identifier of a checked number: server, user and serialized form, all as strings.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public record StatusNumeroId
    {
        public string server { get; set; }
        public string user { get; set; }
        public string _serialized { get; set; }
    }
}
