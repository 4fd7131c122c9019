/*
 * Record of a health reply: a double uptime, a message and a long timestamp.
 */
namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public record HealthCheckOutput
    {
        public double uptime { get; set; }
        public string message { get; set; }
        public long timestamp { get; set; }
    }
}
