/*
 * Exercises the monitor's maintenance pieces against real files in a PastaTemporaria: the temp and
 * log cleaner with an injected clock, logo lookup per branch, the diagnostic text, the tail reader
 * behind the log window, and the tray's test hook and close logic. Each file-based test builds its
 * own folder tree or INI, calls one component, and then asserts on the returned values and on what
 * is left on disk. The tray tests need no files and drive ControladorDaBandeja and
 * GanchoDeTesteDaBandeja directly.
 */
using DradeLia.Wpf.Bandeja;
using DradeLia.Wpf.Configuracao;
using DradeLia.Wpf.Infra;

namespace MonitorDeImpressaoDanfe.Tests;

/// <summary>
/// Limpeza de temporários e logs, logotipo por filial, diagnóstico (janela Sobre), janela de
/// logs e o menu da bandeja com o seu gancho de teste.
/// </summary>
public class ManutencaoTests
{
    /// <summary>
    /// Small fixtures compared by value in the logo tests: LeitorDeLogotipo accepts the Png array
    /// as an image, and the Jpeg array only marks which file was picked.
    /// </summary>
    private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x01 };
    private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46 };

    /// <summary>
    /// Sets the last write time on whichever of folder or file exists at the path, so the cleaner
    /// sees aged entries without any real waiting.
    /// </summary>
    private static void Envelhecer(string caminho, DateTime quando)
    {
        if (Directory.Exists(caminho)) Directory.SetLastWriteTime(caminho, quando);
        else File.SetLastWriteTime(caminho, quando);
    }

    [Fact]
    public void LimpezaApagaSoOQuePassouDaRetencaoENuncaOLogDeHoje()
    {
        using var pasta = new PastaTemporaria();
        var pastas = new PastasDoAplicativo(pasta.Caminho, pasta.Caminho);
        // Fixed clock handed to the cleaner, so retention is measured from this instant and not
        // from the real time.
        var agora = new DateTime(2026, 3, 10, 12, 0, 0);
        var velho = agora.AddDays(-5);
        Directory.CreateDirectory(pastas.TrabalhoDosRelatorios);
        Directory.CreateDirectory(pastas.PdfsTemporarios);
        Directory.CreateDirectory(pastas.Logs);

        string relatorioVelho = Path.Combine(pastas.TrabalhoDosRelatorios, "R_velho");
        Directory.CreateDirectory(relatorioVelho);
        File.WriteAllText(Path.Combine(relatorioVelho, "danfe.jrprint"), "x");
        Envelhecer(Path.Combine(relatorioVelho, "danfe.jrprint"), velho);
        // The folder is aged only after its file is written, because creating a file inside a
        // folder refreshes the folder's write time.
        Envelhecer(relatorioVelho, velho);
        string relatorioComArquivoNovo = Path.Combine(pastas.TrabalhoDosRelatorios, "R_em_uso");
        Directory.CreateDirectory(relatorioComArquivoNovo);
        File.WriteAllText(Path.Combine(relatorioComArquivoNovo, "danfe.jrprint"), "x");
        Envelhecer(Path.Combine(relatorioComArquivoNovo, "danfe.jrprint"), agora);
        // An old folder holding a file stamped with agora, so the cleaner must look inside and
        // keep it; that is why Pastas ends at 1.
        Envelhecer(relatorioComArquivoNovo, velho);
        string pdfVelho = Path.Combine(pastas.PdfsTemporarios, "1001.pdf");
        File.WriteAllText(pdfVelho, "%PDF");
        Envelhecer(pdfVelho, velho);
        string logVelho = Path.Combine(pastas.Logs, "monitor-2026-01-01-pid1.log");
        File.WriteAllText(logVelho, "INFO");
        Envelhecer(logVelho, agora.AddDays(-40));
        string logDeHoje = Path.Combine(pastas.Logs, "monitor-2026-03-10-pid1.log");
        File.WriteAllText(logDeHoje, "INFO");
        // Both logs carry the same timestamp, 40 days back and past the 30-day retention, so only
        // the date in this one's name, which matches agora, can keep it.
        Envelhecer(logDeHoje, agora.AddDays(-40));

        // With diasTemporarios at 0, anything older than agora is eligible, so the 5-day-old PDF
        // and report folder are removed.
        var resultado = new LimpadorDeTemporarios(pastas, agora: () => agora).Executar(diasTemporarios: 0, diasLogs: 30, incluirTmpDoJava: true);

        Assert.Equal(1, resultado.Pastas);
        Assert.Equal(3, resultado.Arquivos); // o conteúdo da R_velho, o PDF e o log velho
        Assert.False(Directory.Exists(relatorioVelho));
        Assert.True(Directory.Exists(relatorioComArquivoNovo));
        Assert.False(File.Exists(pdfVelho));
        Assert.False(File.Exists(logVelho));
        Assert.True(File.Exists(logDeHoje));
    }

    [Fact]
    public void LogotipoDaFilialTemPrioridadeSobreOGeralESemNenhumValeOPadraoDaEmpresa()
    {
        using var pasta = new PastaTemporaria();
        string logoGeral = pasta.Arquivo("logo.png");
        File.WriteAllBytes(logoGeral, Png);
        File.WriteAllBytes(pasta.Arquivo("logo_02.png"), Jpeg);
        string renretra = pasta.Arquivo("renretra.ini");
        // The INI holds the quoted path of the general logo, which LeitorDeLogotipo.Ler loads as
        // the company default.
        File.WriteAllText(renretra, $"[Opcoes]\r\nLogotipo=\"{logoGeral}\"\r\n");
        byte[] daEmpresa = LeitorDeLogotipo.Ler(renretra);

        // A logo_02 file beside the general logo wins for branch 02. Branch 01 has no such file
        // and gets the general logo. With no general logo on disk, the company default is returned
        // and tipo drops from 2 to 1.
        var daFilial02 = ResolvedorDeLogotipoDoDanfe.Resolver(logoGeral, "02", 2, daEmpresa);
        var daFilial01 = ResolvedorDeLogotipoDoDanfe.Resolver(logoGeral, "01", 2, daEmpresa);
        var semLogoNoIni = ResolvedorDeLogotipoDoDanfe.Resolver(pasta.Arquivo("nao-existe.png"), "01", 2, daEmpresa);

        Assert.Equal(Png, daEmpresa);
        Assert.Equal(Jpeg, daFilial02.bytes);
        Assert.Equal(2, daFilial02.tipo);
        Assert.Equal(Png, daFilial01.bytes);
        Assert.Equal(2, daFilial01.tipo);
        Assert.Equal(Png, semLogoNoIni.bytes);
        Assert.Equal(1, semLogoNoIni.tipo);
    }

    /// <summary>
    /// Text with no image header and an otherwise valid image that is too large both make LerImagem
    /// return null instead of bytes.
    /// </summary>
    [Theory]
    [InlineData("texto")]
    [InlineData("grande")]
    public void LogotipoQueNaoEImagemValidaEIgnorado(string caso)
    {
        using var pasta = new PastaTemporaria();
        string caminho = pasta.Arquivo("logo.png");
        byte[] conteudo = caso switch
        {
            "texto" => System.Text.Encoding.ASCII.GetBytes("isto não é uma imagem"),
            _ => Png.Concat(new byte[LeitorDeLogotipo.TamanhoMaximoEmBytes]).ToArray(),
        };
        File.WriteAllBytes(caminho, conteudo);

        Assert.Null(LeitorDeLogotipo.LerImagem(caminho));
    }

    [Fact]
    public void DiagnosticoTrazAConfiguracaoEmUsoEAsPastas()
    {
        using var pasta = new PastaTemporaria();
        string ini = pasta.Ini("[FILIALNFE]", "Filial=01,02", "[IMPRESSAO]", "Danfe=HP-Expedicao", "NumeroDeVias=2");
        // Both folders point at paths that are never created, so the Jasper models line must
        // report "(não encontrada)".
        var pastas = new PastasDoAplicativo(pasta.Arquivo("dados"), pasta.Arquivo("exe"));

        string texto = DiagnosticoDoMonitor.Montar(DiagnosticoDoMonitor.Coletar(ini, LeitorMuConfigNfe.Ler(ini), pastas));

        // Splitting on Environment.NewLine lets Contains match whole lines rather than substrings.
        var linhas = texto.Split(Environment.NewLine);
        Assert.Contains($"Arquivo de configuração: {ini}", linhas);
        Assert.Contains("Filiais: 01,02", linhas);
        Assert.Contains("Impressora do DANFE: HP-Expedicao", linhas);
        Assert.Contains("Número de vias: 2", linhas);
        Assert.Contains($"Logs: {pastas.Logs}", linhas);
        Assert.Contains(linhas, l => l.StartsWith("Modelos Jasper: ") && l.EndsWith("(não encontrada)"));
        Assert.Contains(linhas, l => l.StartsWith("Versão: "));
    }

    [Fact]
    public void JanelaDeLogsMostraAsUltimasLinhasDoLogDoMonitor()
    {
        using var pasta = new PastaTemporaria();
        var log = new LogDoMonitor(Path.Combine(pasta.Caminho, "Logs"));
        // 1005 lines are written, and the asserts pin the limit at 1000: 1005 - 1000 + 1 = 6, so
        // the tail starts at "linha 6".
        for (int i = 1; i <= 1005; i++) log.Info($"linha {i}");

        var linhas = LeitorDeLog.UltimasLinhas(log.CaminhoDoArquivoAtual);

        Assert.Equal(LeitorDeLog.LimiteDeLinhas, linhas.Count);
        Assert.EndsWith("linha 6", linhas[0]);
        Assert.EndsWith("linha 1005", linhas[^1]);
        // A missing file gives an empty list rather than an exception.
        Assert.Empty(LeitorDeLog.UltimasLinhas(Path.Combine(pasta.Caminho, "nao-existe.log")));
    }

    /// <summary>
    /// Interpretar ignores case and surrounding whitespace, maps "pausar" to Pare, and returns null
    /// for any word that is not a menu item.
    /// </summary>
    [Theory]
    [InlineData("abrir", AcaoDoMenu.Abrir)]
    [InlineData(" Configurações\r\n", AcaoDoMenu.Configuracoes)]
    [InlineData("pausar", AcaoDoMenu.Pare)]
    [InlineData("abrir-logs", AcaoDoMenu.AbrirLogs)]
    [InlineData("MONITORAR", AcaoDoMenu.Monitorar)]
    [InlineData("sair", AcaoDoMenu.Sair)]
    [InlineData("reiniciar", null)]
    public void GanchoDaBandejaTraduzOArquivoNoItemDoMenu(string texto, AcaoDoMenu? acao)
    {
        Assert.Equal(acao, GanchoDeTesteDaBandeja.Interpretar(texto));
        // The hook file name embeds the instance index, so each instance reads its own file.
        Assert.Equal("bandeja-03.acao", GanchoDeTesteDaBandeja.NomeDoArquivo("03"));
    }

    /// <summary>
    /// The first close hides the window and asks for the notice; after the window is shown again, a
    /// second close hides it without one. TentarAbrirConfiguracao refuses a second call. After
    /// SolicitarSaida the next close ends the app, a repeated exit request is refused, and
    /// configuring is no longer allowed.
    /// </summary>
    [Fact]
    public void BandejaOcultaNoXAvisaSoNaPrimeiraVezESairFechaDeVerdade()
    {
        var bandeja = new ControladorDaBandeja();

        var primeira = bandeja.AoFecharJanela();
        Assert.True(bandeja.DeveMostrarBalaoCritico());
        Assert.True(bandeja.PodePare(monitorando: true));
        Assert.False(bandeja.PodeMonitorar(monitorando: true));
        bandeja.AoMostrarJanela();
        var segunda = bandeja.AoFecharJanela();
        Assert.True(bandeja.TentarAbrirConfiguracao());
        Assert.False(bandeja.TentarAbrirConfiguracao());
        Assert.True(bandeja.SolicitarSaida());
        var aoSair = bandeja.AoFecharJanela();

        Assert.Equal(new DecisaoDeFechamento(AcaoDeFechamento.Ocultar, true), primeira);
        Assert.Equal(new DecisaoDeFechamento(AcaoDeFechamento.Ocultar, false), segunda);
        Assert.Equal(AcaoDeFechamento.Encerrar, aoSair.Acao);
        Assert.False(bandeja.SolicitarSaida());
        Assert.False(bandeja.PodeConfigurar);
    }
}
