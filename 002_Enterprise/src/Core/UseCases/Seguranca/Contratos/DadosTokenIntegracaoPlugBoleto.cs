/*
 * Groups OidPessoaBancaria, the logged-in UsuarioLogado and an optional ApiKey into one mutable
 * record.
 */
using Enterprise.Web;

namespace Enterprise.UseCases.Seguranca.Contratos
{
    public record DadosTokenIntegracaoPlugBoleto()
    {
        public int OidPessoaBancaria { get; set; }
        public UsuarioLogado Usuario { get; set; }
        public string? ApiKey { get; set; }
    }
}
