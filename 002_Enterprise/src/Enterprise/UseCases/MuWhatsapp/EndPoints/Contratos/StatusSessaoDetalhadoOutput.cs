/*
 * Detailed session status as strings: state, QR code text and version.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public record StatusSessaoDetalhadoOutput
    {
        public string status { get; set; }
        public string qrcode { get; set; }
        public string version { get; set; }
    }
}
