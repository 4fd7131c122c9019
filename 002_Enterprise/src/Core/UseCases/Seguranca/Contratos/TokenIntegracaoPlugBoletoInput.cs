/*
 * Request data for a token: an optional ApiKey and the OidPessoaBancaria it applies to.
 */
namespace Enterprise.UseCases.Seguranca.Contratos
{
    public record TokenIntegracaoPlugBoletoInput
    {
        public string? ApiKey { get; set; }
        public int OidPessoaBancaria { get; set; }
    }
}
