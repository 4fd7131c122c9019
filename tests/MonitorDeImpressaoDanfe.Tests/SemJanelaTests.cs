/*
 * Runs the headless executor over CicloDoMonitor with fake services and printers, wired the way
 * the app's startup wires them, and checks exit codes, the stop file and what was printed.
 * Configuracao builds the settings from INI bytes in memory, so only the stop file and the last
 * test's INI touch disk. ExecutorSemJanela returns 0 on a clean stop and 1 when a single cycle
 * hits a print failure.
 */
using DradeLia.Wpf.Ciclo;
using DradeLia.Wpf.Configuracao;
using DradeLia.Wpf.Impressao;
using DradeLia.Wpf.Infra;
using DradeLia.Wpf.Servicos;

namespace MonitorDeImpressaoDanfe.Tests;

/// <summary>
/// O modo sem janela (--sem-janela) com o arquivo de parada, o ciclo único (--ciclo-unico) e o
/// modo de serviços falsos (--servicos-falsos), montados como o App os monta.
/// </summary>
public class SemJanelaTests
{
    /// <summary>
    /// Parses INI text straight from bytes, with one branch and one printer, and reads no file.
    /// </summary>
    private static ConfiguracaoDoMonitor Configuracao() =>
        LeitorMuConfigNfe.Interpretar(ArquivoIni.Interpretar(System.Text.Encoding.UTF8.GetBytes(
            "[FILIALNFE]\r\nFilial=01\r\n[IMPRESSAO]\r\nDanfe=HP\r\n")));

    [Fact]
    public async Task CicloUnicoComFalhaSaiComUm()
    {
        using var pasta = new PastaTemporaria();
        // Every item fails with the same message, so the single cycle must end with exit code 1.
        var impressor = new ImpressorDeDanfeFalso { FalhaPara = _ => "Sem papel" };
        var executor = new ExecutorSemJanela(new CicloDoMonitor(ServicosDoMonitorFalso.ComTresItensNaFila(), impressor, Configuracao()),
            cicloUnico: true, pasta.Arquivo("parar-01.sinal"));

        Assert.Equal(1, await executor.ExecutarAsync());
    }

    [Fact]
    public async Task SemJanelaRodaAteOArquivoDeParadaAparecerEIgnoraOEsquecido()
    {
        using var pasta = new PastaTemporaria();
        // The stop file name is built from the instance index, as the app builds it.
        string parada = pasta.Arquivo(ExecutorSemJanela.NomeDoArquivoDeParada("01"));
        File.WriteAllText(parada, ""); // esquecido de uma execução anterior
        var servicos = ServicosDoMonitorFalso.ComTresItensNaFila();
        int esperas = 0;
        // aguardar replaces the wait between passes and creates the stop file on its second call,
        // so the loop runs at least twice before it can see the file.
        var ciclo = new CicloDoMonitor(servicos, new ImpressorDeDanfeFalso(), Configuracao(),
            aguardar: async (tempo, ct) =>
            {
                // Depois de duas passadas o operador cria o arquivo de parada.
                if (++esperas == 2) File.WriteAllText(parada, "");
                await Task.Delay(20, ct);
            });

        // WaitAsync bounds the test at 30 seconds in case the stop file is never noticed.
        int codigo = await new ExecutorSemJanela(ciclo, cicloUnico: false, parada).ExecutarAsync()
            .WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(0, codigo);
        Assert.Empty(servicos.Fila);
        // The file left from before the start did not end the run early, and the stop file is gone
        // once the executor returns.
        Assert.False(File.Exists(parada));
        Assert.True(esperas >= 2);
    }

    [Fact]
    public async Task ModoServicosFalsosIniciaEImprimeOsTresItensDaFila()
    {
        using var pasta = new PastaTemporaria();
        string ini = pasta.Ini("[FILIALNFE]", "Filial=01", "[IMPRESSAO]", "Danfe=HP-Teste");
        var argumentos = Argumentos.Analisar(new[] { "--servicos-falsos", "--sem-janela", "--ciclo-unico", "--config", ini });
        var servicos = ServicosDoMonitorFalso.ComTresItensNaFila();
        var impressor = new ImpressorDeDanfeFalso();

        // A unique mutex prefix keeps this instance from clashing with other test runs or with a
        // running monitor.
        using var inicio = new InicializadorDoMonitor(argumentos, servicos,
            prefixoDoMutex: @"Local\MonitorTeste-" + Guid.NewGuid().ToString("N") + "-").Executar();
        // ServicosFalsos comes from the command line, so the raw printer must be the fake one.
        var raw = InicializadorDoMonitor.CriarImpressorRaw(argumentos.ServicosFalsos);
        var executor = new ExecutorSemJanela(new CicloDoMonitor(servicos, impressor, inicio.Configuracao, impressorRaw: raw),
            argumentos.CicloUnico, Path.Combine(pasta.Caminho, ExecutorSemJanela.NomeDoArquivoDeParada(inicio.Instancia.IndiceNN)));
        int codigo = await executor.ExecutarAsync();

        Assert.Null(inicio.Recusa);
        Assert.IsType<ImpressorRawDeDanfeFalso>(raw);
        Assert.Equal(0, codigo);
        // Each of the three queued items goes to the printer named in the INI's Danfe entry, and
        // the history records them in NumOrd order.
        Assert.Equal(new[] { "HP-Teste", "HP-Teste", "HP-Teste" }, impressor.Impressoes.Select(i => i.Impressora));
        Assert.All(impressor.Impressoes, i => Assert.True(i.Tamanho > 0));
        Assert.Equal(new long[] { 1001, 1002, 1003 }, servicos.Historico.Select(h => h.NumOrd));
        Assert.Empty(servicos.Fila);
    }
}
