/*
 * Result record carrying a single optional Token string.
 */
namespace Enterprise.UseCases.Seguranca.Contratos
{
    public record TokenIntegracaoPlugBoletoOutput
    {
        public string? Token { get; set; }
    }
}
