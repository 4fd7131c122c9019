using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;

namespace Enterprise.Tests;

/// <summary>
/// A API sobe como o Program.Main a sobe com --executarApi (CreateHostBuilder), no substituto SQLite, e responde.
/// </summary>
[Collection("ambiente")]
public class ApiTests
{
    [Fact]
    public async Task ApiSobeEListaAsLinhasGravadasNoBanco()
    {
        string arquivo = AmbienteDeTeste.NovoBancoSqlite();
        int porta = AmbienteDeTeste.PortaLivre();
        // Set before the host is built so Kestrel binds the free port; cleared in finally so later
        // tests in the collection do not inherit it.
        Environment.SetEnvironmentVariable("ASPNETCORE_URLS", $"http://127.0.0.1:{porta}");

        // Cria o esquema pelo modelo do EF, como o servidor faz na primeira conexão, e grava duas UFs.
        using (var dbContext = new ObterDBContext().Obter())
        {
            // The PROVINCIA rows reuse the ITEM OIDs: the asserted abbreviation comes from
            // PROVINCIA, the name from ITEM.
            dbContext.Database.ExecuteSqlRaw(
                "INSERT INTO ITEM (OID, NOME, EXCLUIDO) VALUES (901, 'São Paulo', 0), (902, 'Minas Gerais', 0);" +
                "INSERT INTO PROVINCIA (OID, SIGLA) VALUES (901, 'SP'), (902, 'MG');");
        }

        using var host = Program.CreateHostBuilder(new[] { "--executarApi" }).Build();
        await host.StartAsync();
        try
        {
            using var http = new HttpClient();
            string json = await http.GetStringAsync($"http://127.0.0.1:{porta}/api/provincias");

            Assert.Contains("\"SP\"", json);
            Assert.Contains("Minas Gerais", json);
        }
        finally
        {
            await host.StopAsync();
            Environment.SetEnvironmentVariable("ASPNETCORE_URLS", null);
            // Pooled SQLite connections keep the file open, so deleting it first could fail.
            SqliteConnection.ClearAllPools();
            File.Delete(arquivo);
        }
    }
}
