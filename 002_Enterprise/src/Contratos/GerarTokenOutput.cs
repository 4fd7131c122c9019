/*
 * Record grouping the string fields of a token reply: status, session, token, message and full.
 */
namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    public record GerarTokenOutput
    {
        public string status { get; set; }  
        public string session { get; set; }  
        public string token { get; set; }  
        public string message { get; set; }  
        public string full { get; set; }  
    }
}
