using System.Net;
using System.Net.Sockets;

namespace Enterprise.Tests;

/// <summary>
/// Variáveis de ambiente que o servidor lê na partida, apontadas para o SQLite (substituto do SQL Server)
/// num arquivo novo. Os testes que mexem no ambiente do processo ficam na mesma coleção (sem paralelismo).
/// </summary>
public static class AmbienteDeTeste
{
    /// <summary>
    /// Each call points the process environment at a new temp file named by a GUID, so every test
    /// starts on an empty database; the caller deletes the returned path.
    /// </summary>
    public static string NovoBancoSqlite()
    {
        string arquivo = Path.Combine(Path.GetTempPath(), $"enterprise-teste-{Guid.NewGuid():N}.db");
        Environment.SetEnvironmentVariable("DB_PROVIDER", "sqlite");
        Environment.SetEnvironmentVariable("DB_NAME", arquivo);
        Environment.SetEnvironmentVariable("AUTENTICACAO_USUARIO", "NENHUM");
        Environment.SetEnvironmentVariable("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS", "60");
        return arquivo;
    }

    public static int PortaLivre()
    {
        // Port 0 lets the OS choose a free loopback port; the listener is stopped so the host can
        // bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int porta = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return porta;
    }
}

[CollectionDefinition("ambiente", DisableParallelization = true)]
public class ColecaoAmbiente { }
