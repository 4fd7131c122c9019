namespace Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos
{
    // Resposta de GET /api/{sessao}/host-device do serviço MuWhatsapp: dados do aparelho em "response".
    public record HostDeviceOutput
    {
        public string status { get; set; }
        public HostDeviceInfo response { get; set; }
    }
}
