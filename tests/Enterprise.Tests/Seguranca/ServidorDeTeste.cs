using Microsoft.Extensions.Hosting;

namespace Enterprise.Tests.Seguranca;

/// <summary>
/// Sobe a API como o --executarApi a liga (Program.CreateHostBuilder, Startup), numa porta livre de 127.0.0.1,
/// com o ambiente que o teste já configurou (AUTENTICACAO_USUARIO é lido na partida).
/// </summary>
internal sealed class ServidorDeTeste : IDisposable
{
    private readonly IHost _host;

    public HttpClient Cliente { get; }

    public IServiceProvider Servicos => _host.Services;

    public ServidorDeTeste()
    {
        // A free port per instance, so servers from consecutive tests do not collide.
        string url = $"http://127.0.0.1:{AmbienteDeTeste.PortaLivre()}";
        _host = Program.CreateHostBuilder(new[] { "--urls", url }).Build();
        // Started synchronously, so the first request already finds the API listening.
        _host.Start();
        Cliente = new HttpClient { BaseAddress = new Uri(url) };
    }

    public void Dispose()
    {
        // The client goes first, then the host is stopped and then disposed.
        Cliente.Dispose();
        _host.StopAsync().GetAwaiter().GetResult();
        _host.Dispose();
    }
}
