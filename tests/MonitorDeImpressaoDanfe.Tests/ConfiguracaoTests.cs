/*
 * Tests reading the ini into the monitor configuration and saving it from the configuration
 * screen's view model. When the target path is not writable, the write is handed to an elevated
 * run of the monitor, whose encoded payload is decoded and checked. Start with Windows is also
 * registered and removed. Doubles replace the printer list, the startup registry and the
 * elevation; the elevation double parses its argument string and calls the same applier the app
 * uses, so encoding, parsing and writing all run for real.
 */
using DradeLia.Wpf.Configuracao;
using DradeLia.Wpf.Infra;
using DradeLia.Wpf.ViewModels;

namespace MonitorDeImpressaoDanfe.Tests;

/// <summary>
/// A configuração: ler o muConfigNFe.ini, validar e gravar pela tela de configuração (com a
/// gravação elevada por --aplicar-configuracao) e o início com o Windows.
/// </summary>
public class ConfiguracaoTests
{
    private sealed class ListadorFixo : IListadorDeImpressoras
    {
        public IReadOnlyList<string> Listar() => new[] { "HP-Expedicao", "ZEBRA-GK420" };
    }

    private sealed class RegistroNaMemoria : IRepositorioDeInicializacao
    {
        /// <summary>
        /// Keeps the command in memory; setting Falhar makes Gravar throw the access-denied
        /// exception a protected registry would raise.
        /// </summary>
        public string? Comando { get; set; }
        public bool Falhar { get; set; }
        public string? LerComando() => Comando;
        public void Gravar(string comando) { if (Falhar) throw new UnauthorizedAccessException("Acesso negado ao registro."); Comando = comando; }
        public void Remover() => Comando = null;
    }

    private sealed class ElevadorQueAplica : IElevador
    {
        private readonly string _caminhoDoIni;
        public ElevadorQueAplica(string caminhoDoIni) => _caminhoDoIni = caminhoDoIni;
        public List<string> Chamadas { get; } = new();

        // O processo elevado é o próprio monitor com --aplicar-configuracao: o mesmo caminho do App.
        public int ExecutarComoAdministrador(string argumentos)
        {
            Chamadas.Add(argumentos);
            // The payload is applied to a path the test controls, so the result can be read back
            // afterwards.
            var analisados = Argumentos.Analisar(argumentos.Split(' '));
            return AplicadorElevado.Executar(analisados.AplicarConfiguracao!, _caminhoDoIni);
        }
    }

    [Fact]
    public void LeituraDoIniMontaAConfiguracaoDoMonitorPedido()
    {
        using var pasta = new PastaTemporaria();
        // Values are trimmed and quotes removed: " 01 , 03" gives two branches, "'5', 6" gives
        // digits 5 and 6, and the logo path loses its double quotes.
        string ini = pasta.Ini(
            "[FILIALNFE]", "Filial= 01 , 03",
            "[IMPRESSAO]", "Danfe=HP-Expedicao", "DanfePaisagem=HP-A3", "NumeroDeVias=3",
            "[VARIOSMONITORES]", "TrabalhaComVariosMonitores=s", "VariosMonitores1=0,1", "VariosMonitores2='5', 6",
            "[MONITOR]", "DiasRetencaoLogs=0",
            "[Danfe]", "numerodecimaisquantidade=2", "PadraoLogoTipoDanfe=1", "LogoTipoDanfe=\"C:\\logos\\logo.png\"");

        // Index 2 picks the VariosMonitores2 range, so the digits are 5 and 6, not 0 and 1.
        var configuracao = LeitorMuConfigNfe.Ler(ini, 2);

        Assert.True(configuracao.ArquivoExiste);
        Assert.Equal(new[] { "01", "03" }, configuracao.Filiais);
        Assert.Equal("HP-A3", configuracao.ImpressoraPadraoPaisagem);
        Assert.Equal(3, configuracao.NumeroDeVias);
        Assert.True(configuracao.VariosMonitores);
        Assert.Equal(new[] { 5, 6 }, configuracao.DigitosNumOrd);
        Assert.Equal(30, configuracao.DiasDeRetencaoDosLogs); // 0 é inválido: vale o padrão
        Assert.Equal(2, configuracao.CasasDecimaisQuantidade);
        Assert.Equal(1, configuracao.TipoLogotipo);
        Assert.Equal(@"C:\logos\logo.png", configuracao.CaminhoDaLogoDoDanfe);
        // A missing file still yields a configuration, flagged as absent.
        Assert.False(LeitorMuConfigNfe.Ler(pasta.Arquivo("nao-existe.ini")).ArquivoExiste);
    }

    [Fact]
    public void TituloDaJanelaMostraAEmpresaDoIni()
    {
        using var pasta = new PastaTemporaria();
        string ini = pasta.Ini("[VARIOSMONITORES]", "TrabalhaComVariosMonitores=S", "[EMPRESA]", "Nome= Comercial Exemplo Ltda ");

        var configuracao = LeitorMuConfigNfe.Ler(ini);

        // The company name is trimmed and added after the day-first date.
        Assert.Equal("GalraRo - Monitor - Impressão do DANFE [01/1.0] - 02/03/2025 - Comercial Exemplo Ltda",
            TituloDaJanela.Montar(configuracao.VariosMonitores, "1.0", "01", new DateTime(2025, 3, 2), configuracao.Empresa));
    }

    [Fact]
    public void SalvarNaTelaGravaOIniMantendoOResto()
    {
        using var pasta = new PastaTemporaria();
        string ini = pasta.Ini("[FILIALNFE]", "Filial=01", "[BANCO]", "Servidor=SQL01", "[IMPRESSAO]", "Danfe=HP-Expedicao");
        // The default path points to another file, so the edits must go to the opened ini itself.
        var tela = new ConfiguracaoViewModel(ini, LeitorMuConfigNfe.Ler(ini), new GravadorDeConfiguracao(caminhoPadrao: pasta.Arquivo("padrao.ini")), new ListadorFixo());
        bool? concluiu = null;
        tela.AoConcluir = ok => concluiu = ok;

        tela.Filial = "01,02";
        tela.Impressora = "ZEBRA-GK420";
        // The ini sets no copy count; one press of the more-copies command gives 2 after
        // reloading.
        tela.MaisViasCommand.Execute(null);
        tela.SalvarCommand.Execute(null);

        Assert.True(concluiu);
        Assert.Equal("", tela.Erro);
        var relida = LeitorMuConfigNfe.Ler(ini);
        Assert.Equal(new[] { "01", "02" }, relida.Filiais);
        Assert.Equal("ZEBRA-GK420", relida.ImpressoraPadrao);
        Assert.Equal(2, relida.NumeroDeVias);
        // The unrelated [BANCO] key survives, so saving merges into the file instead of replacing
        // it.
        Assert.Equal("SQL01", ArquivoIni.Ler(ini).Obter("BANCO", "Servidor"));
    }

    /// <summary>
    /// Each row breaks one rule and expects its message: empty branch, zero copies, a letter in the
    /// range, and multiple monitors with no range.
    /// </summary>
    [Theory]
    [InlineData("", 1, false, "", ValidadorDeConfiguracao.FilialObrigatoria)]
    [InlineData("01", 0, false, "", ValidadorDeConfiguracao.ViasInvalidas)]
    [InlineData("01", 1, false, "1,x", ValidadorDeConfiguracao.FaixaInvalida)]
    [InlineData("01", 1, true, "", ValidadorDeConfiguracao.FaixaObrigatoria)]
    public void SalvarComDadoInvalidoMostraOErroENaoGrava(string filial, int vias, bool varios, string faixa, string erro)
    {
        using var pasta = new PastaTemporaria();
        string ini = pasta.Ini("[FILIALNFE]", "Filial=09");
        var tela = new ConfiguracaoViewModel(ini, LeitorMuConfigNfe.Ler(ini), new GravadorDeConfiguracao(caminhoPadrao: ini), new ListadorFixo())
        {
            Filial = filial, NumeroDeVias = vias, VariosMonitores = varios, Faixa = faixa,
        };

        tela.Salvar();

        Assert.Equal(erro, tela.Erro);
        // No write was attempted: there is no result and the file keeps branch 09.
        Assert.Null(tela.UltimoResultado);
        Assert.Equal(new[] { "09" }, LeitorMuConfigNfe.Ler(ini).Filiais);
    }

    [Fact]
    public void SemPermissaoNoCaminhoPadraoAGravacaoSobeElevadaPorAplicarConfiguracao()
    {
        using var pasta = new PastaTemporaria();
        // O "caminho padrão" é uma pasta: gravar nele dá UnauthorizedAccessException, como em C:\Windows sem administrador.
        string padrao = pasta.Arquivo("muconfignfe-protegido.ini");
        Directory.CreateDirectory(padrao);
        string destinoDoElevado = pasta.Arquivo("gravado-pelo-elevado.ini");
        var elevador = new ElevadorQueAplica(destinoDoElevado);
        var dados = new DadosDeConfiguracao { Filial = "04", ImpressoraDanfe = "HP", NumeroDeVias = 1, VariosMonitores = true, FaixaNumOrd = "7" };

        // Index 3 travels with the data to the elevated run; reading back with index 3 finds range
        // 7 in the written file.
        var resultado = new GravadorDeConfiguracao(elevador, padrao).Gravar(padrao, dados, 3);

        Assert.True(resultado.Sucesso);
        Assert.True(resultado.Elevou);
        // Exactly one elevation call, whose arguments start with the applier's flag followed by a
        // space.
        Assert.StartsWith(AplicadorElevado.Argumento + " ", Assert.Single(elevador.Chamadas));
        var gravada = LeitorMuConfigNfe.Ler(destinoDoElevado, 3);
        Assert.Equal(new[] { "04" }, gravada.Filiais);
        Assert.Equal(new[] { 7 }, gravada.DigitosNumOrd);
    }

    /// <summary>
    /// Exit code 1 for a payload that does not decode, 2 for a decoded payload with index 11 or a
    /// blank branch; in all three cases the file is not created.
    /// </summary>
    [Theory]
    [InlineData("não é base64", 1)]
    [InlineData("indice 11", 2)]
    [InlineData("sem filial", 2)]
    public void AplicarConfiguracaoRecusaCargaInvalidaComSeuCodigo(string caso, int codigo)
    {
        using var pasta = new PastaTemporaria();
        string carga = caso switch
        {
            "não é base64" => "%%%",
            "indice 11" => AplicadorElevado.Codificar(new DadosDeConfiguracao { Filial = "01" }, 11),
            _ => AplicadorElevado.Codificar(new DadosDeConfiguracao { Filial = " " }, 1),
        };

        Assert.Equal(codigo, AplicadorElevado.Executar(carga, pasta.Arquivo("mu.ini")));
        Assert.False(File.Exists(pasta.Arquivo("mu.ini")));
    }

    [Fact]
    public void IniciarComWindowsGravaOComandoDaBandejaComOIniForaDoPadrao()
    {
        using var pasta = new PastaTemporaria();
        string ini = pasta.Ini("[FILIALNFE]", "Filial=01");
        var registro = new RegistroNaMemoria();
        // The ini lies outside the default path, so the registered command must carry --config
        // with it.
        var inicio = new InicioComWindows(registro, @"C:\Monitor\MonitorDeImpressaoDanfe.exe", ini);
        var tela = new ConfiguracaoViewModel(ini, LeitorMuConfigNfe.Ler(ini), new GravadorDeConfiguracao(caminhoPadrao: ini), new ListadorFixo(), inicio);

        tela.IniciarComWindows = true;
        tela.Salvar();

        // Both paths are quoted and the tray flag comes before --config.
        Assert.Equal($"\"C:\\Monitor\\MonitorDeImpressaoDanfe.exe\" --iniciar-na-bandeja --config \"{ini}\"", registro.Comando);
        Assert.True(inicio.Ativo);
        // O comando gravado é entendido pelo próprio monitor.
        var argumentos = Argumentos.Analisar(new[] { "--iniciar-na-bandeja", "--config", ini });
        Assert.True(argumentos.IniciarNaBandeja);
        Assert.Empty(argumentos.Erros);

        // Turning the option off removes the entry on the next save.
        tela.IniciarComWindows = false;
        tela.Salvar();
        Assert.Null(registro.Comando);
    }

    [Fact]
    public void FalhaNoRegistroImpedeAGravacaoDoIni()
    {
        using var pasta = new PastaTemporaria();
        string ini = pasta.Ini("[FILIALNFE]", "Filial=01");
        var inicio = new InicioComWindows(new RegistroNaMemoria { Falhar = true }, @"C:\Monitor\m.exe", Argumentos.CaminhoPadraoDoIni);
        var tela = new ConfiguracaoViewModel(ini, LeitorMuConfigNfe.Ler(ini), new GravadorDeConfiguracao(caminhoPadrao: ini), new ListadorFixo(), inicio)
        {
            Filial = "05",
            IniciarComWindows = true,
        };

        tela.Salvar();

        // The registry failure becomes the screen's error, and the ini keeps branch 01 instead of
        // 05.
        Assert.StartsWith("Não foi possível ligar o início com o Windows", tela.Erro);
        Assert.Equal(new[] { "01" }, LeitorMuConfigNfe.Ler(ini).Filiais);
    }
}
