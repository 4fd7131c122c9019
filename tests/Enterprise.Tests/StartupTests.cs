/*
 * Checks that building the host with --executarApi succeeds even when
 * LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS is missing, zero or non-numeric. Resolving the session
 * tracker then throws, with the variable's name in the message.
 */
using Enterprise.Utils.Licenciamento;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Enterprise.Tests;

[Collection("ambiente")]
public class StartupTests
{
    [Theory]
    [InlineData(null)]
    [InlineData("0")]
    [InlineData("abc")]
    public void TimeoutDeSessaoAusenteOuInvalidoRecusaOControleDeSessoes(string valor)
    {
        AmbienteDeTeste.NovoBancoSqlite();
        Environment.SetEnvironmentVariable("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS", valor);

        // Build alone does not throw; the error only appears when the tracker is resolved.
        using var host = Program.CreateHostBuilder(new[] { "--executarApi" }).Build();

        // Throws<Exception> requires exactly System.Exception, not a derived exception type.
        var erro = Assert.Throws<Exception>(() => host.Services.GetRequiredService<ISessaoAplicativoConexaoTracker>());
        Assert.Contains("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS", erro.Message);
    }
}
