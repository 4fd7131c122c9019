namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    // Resposta de GET /api/{sessao}/get-phone-number do serviço MuWhatsapp: número da sessão em "response".
    public record NumeroTelefoneOutput
    {
        public string status { get; set; }
        public string response { get; set; }
    }
}
