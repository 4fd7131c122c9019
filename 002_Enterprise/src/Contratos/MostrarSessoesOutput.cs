using System.Collections.Generic;

namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    // Resposta de GET /api/{secretKey}/show-all-sessions do serviço MuWhatsapp: nomes das sessões em "response".
    public record MostrarSessoesOutput
    {
        public string status { get; set; }
        public List<string> response { get; set; }
    }
}
