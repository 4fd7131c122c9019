/*
 * Top-level number-status response: a status string plus the StatusNumeroInfo details.
 */
namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public record StatusNumeroOutput
    {
        public string status { get; set; }
        public StatusNumeroInfo response { get; set; }
    }
}
