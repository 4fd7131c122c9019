/*
 * Runs the monitor start-up as the app does: parse arguments, read the ini, take a named mutex
 * slot, check database readiness and open a session. On success it checks the resulting
 * configuration and session request; on failure it checks the exit code and reason, and that the
 * slot was released. Each test uses its own GUID-based mutex prefix so tests do not contend for
 * slots. Further tests cover how a refusal is shown, the search order for the database ini, and
 * closing a session only once.
 */
using DradeLia.Wpf.Infra;
using DradeLia.Wpf.Servicos;

namespace MonitorDeImpressaoDanfe.Tests;

/// <summary>
/// O início do monitor como o App o faz: argumentos, ini, instância única, prontidão da base,
/// sessão e, em cada falha, a recusa com o seu código de saída.
/// </summary>
public class InicioTests
{
    /// <summary>
    /// Local\ places the mutex names in the session namespace; the GUID gives each test its own set
    /// of slots.
    /// </summary>
    private static string PrefixoUnico() => @"Local\MonitorTeste-" + Guid.NewGuid().ToString("N") + "-";

    private static string IniDeUmaFilial(PastaTemporaria pasta) => pasta.Ini(
        "[FILIALNFE]", "Filial=01,02",
        "[IMPRESSAO]", "Danfe=HP-Expedicao", "NumeroDeVias=2",
        "[MONITOR]", "UsuarioOid=7");

    [Fact]
    public void InicioComIniValidoAbreASessaoComAsFiliaisDoIni()
    {
        using var pasta = new PastaTemporaria();
        var argumentos = Argumentos.Analisar(new[] { "--config", IniDeUmaFilial(pasta), "--servicos-falsos" });
        var servicos = new ServicosRoteirizados();

        // Machine name and executable label are injected so the session request can be checked
        // against them.
        using var inicio = new InicializadorDoMonitor(argumentos, servicos, prefixoDoMutex: PrefixoUnico(),
            estacao: "ESTACAO1", executavel: "MONITORIMPDANFE 1.0").Executar();

        Assert.Null(inicio.Recusa);
        // The fake gives the session oid 1, and this start takes slot 01.
        Assert.Equal(1, inicio.SessaoOid);
        Assert.Equal("01", inicio.Instancia.IndiceNN);
        Assert.Equal(new[] { "01", "02" }, inicio.Configuracao.Filiais);
        Assert.Equal("HP-Expedicao", inicio.Configuracao.ImpressoraPadrao);
        Assert.Equal(2, inicio.Configuracao.NumeroDeVias);
        var pedido = Assert.Single(servicos.SessoesPedidas);
        Assert.Equal(new[] { "01", "02" }, pedido.Filiais);
        Assert.Equal(7, pedido.UsuarioOid);
        Assert.Equal("ESTACAO1", pedido.Estacao);
    }

    [Fact]
    public void RenretraIniDaBaseEProcuradoPorUltimoNaPastaDoWindows()
    {
        // A estação FoxPro guarda o Renretra.ini em C:\Windows; aqui (Linux) a pasta do Windows é "" e fica de fora.
        var diretorios = Enterprise.Utils.RenretraIni.ObterDiretorios();

        // Past the first entry, the expected order is current directory, application base
        // directory, then the system folder; the first entry is not checked.
        Assert.Equal(new[] { Environment.CurrentDirectory, AppContext.BaseDirectory, Environment.GetFolderPath(Environment.SpecialFolder.Windows) },
            diretorios[1..]);
    }

    /// <summary>
    /// Each scenario changes only the ini, the arguments or one service answer; for example, no
    /// answer at the readiness check gives 1 (technical failure), while E0023 gives 3.
    /// </summary>
    [Theory]
    [InlineData("argumento desconhecido", 2, "argumentos")]
    [InlineData("ini sem filial", 2, "filial não configurada")]
    [InlineData("faixa com letra", 2, "faixa inválida")]
    [InlineData("vários monitores sem faixa", 2, "faixa não configurada")]
    [InlineData("base sem o script (E0023)", 3, "base não preparada")]
    [InlineData("base não respondeu", 1, "falha técnica")]
    [InlineData("sessão E001A", 2, "filial não configurada")]
    [InlineData("sessão E001D", 4, "limite de sessões")]
    [InlineData("sessão E001E", 4, "chave da filial em uso")]
    [InlineData("sessão com outro erro", 1, "falha técnica")]
    public void InicioRecusaCadaFalhaComSeuCodigoDeSaida(string cenario, int codigo, string motivo)
    {
        using var pasta = new PastaTemporaria();
        var linhas = new List<string> { "[FILIALNFE]", "Filial=01" };
        var extras = new List<string>();
        var servicos = new ServicosRoteirizados();
        switch (cenario)
        {
            case "argumento desconhecido": extras.Add("--nao-existe"); break;
            case "ini sem filial": linhas = new List<string> { "[IMPRESSAO]", "Danfe=HP" }; break;
            case "faixa com letra": linhas.AddRange(new[] { "[VARIOSMONITORES]", "TrabalhaComVariosMonitores=S", "VariosMonitores1=1,a" }); break;
            case "vários monitores sem faixa": linhas.AddRange(new[] { "[VARIOSMONITORES]", "TrabalhaComVariosMonitores=S" }); break;
            case "base sem o script (E0023)": servicos.Prontidao = () => ResultadoServico<ProntidaoDaBase>.Erro("E0023", "Falta a tabela FilaImpressaoDanfe."); break;
            case "base não respondeu": servicos.Prontidao = () => ResultadoServico<ProntidaoDaBase>.SemConexao("timeout"); break;
            case "sessão E001A": servicos.Sessao = _ => ResultadoServico<SessaoAberta>.Erro("E001A", ""); break;
            case "sessão E001D": servicos.Sessao = _ => ResultadoServico<SessaoAberta>.Erro("E001D", ""); break;
            case "sessão E001E": servicos.Sessao = _ => ResultadoServico<SessaoAberta>.Erro("E001E", "A filial 01 já é monitorada."); break;
            case "sessão com outro erro": servicos.Sessao = _ => ResultadoServico<SessaoAberta>.Erro("E0000", "falhou"); break;
        }
        // Extra arguments come after --config and its path, so only the unknown flag is rejected.
        var argumentos = Argumentos.Analisar(new[] { "--config", pasta.Ini(linhas.ToArray()) }.Concat(extras));
        string prefixo = PrefixoUnico();

        using var inicio = new InicializadorDoMonitor(argumentos, servicos, prefixoDoMutex: prefixo).Executar();

        Assert.NotNull(inicio.Recusa);
        Assert.Equal(codigo, inicio.Recusa.CodigoDeSaida);
        Assert.Equal(motivo, inicio.Recusa.Motivo);
        // A recusa devolve o mutex: outro monitor consegue a posição 01.
        using var outra = InstanciaUnica.Adquirir(false, prefixo);
        Assert.NotNull(outra);
    }

    [Fact]
    public void SegundaInstanciaNaMesmaMaquinaERecusadaComCodigo4()
    {
        using var pasta = new PastaTemporaria();
        string prefixo = PrefixoUnico();
        // With multiple monitors off, the held slot leaves no other, so the start is refused with
        // code 4 before any session is requested.
        using var primeira = InstanciaUnica.Adquirir(false, prefixo);
        var argumentos = Argumentos.Analisar(new[] { "--config", IniDeUmaFilial(pasta) });
        var servicos = new ServicosRoteirizados();

        using var inicio = new InicializadorDoMonitor(argumentos, servicos, prefixoDoMutex: prefixo).Executar();

        Assert.Equal(4, inicio.Recusa.CodigoDeSaida);
        Assert.Equal("instância já aberta", inicio.Recusa.Motivo);
        Assert.Empty(servicos.SessoesPedidas);
    }

    [Fact]
    public void VariosMonitoresOcupamAsPosicoesSeguintesComAFaixaDeCadaUm()
    {
        using var pasta = new PastaTemporaria();
        string ini = pasta.Ini("[FILIALNFE]", "Filial=01",
            "[VARIOSMONITORES]", "TrabalhaComVariosMonitores=S", "VariosMonitores1=0,1,2", "VariosMonitores2=3, 4");
        string prefixo = PrefixoUnico();
        var argumentos = Argumentos.Analisar(new[] { "--config", ini });

        // Both starts share a prefix and the first keeps its slot until the method ends, so the
        // second takes slot 02 and the VariosMonitores2 range, with its spaces trimmed.
        using var primeiro = new InicializadorDoMonitor(argumentos, new ServicosRoteirizados(), prefixoDoMutex: prefixo).Executar();
        using var segundo = new InicializadorDoMonitor(argumentos, new ServicosRoteirizados(), prefixoDoMutex: prefixo).Executar();

        Assert.Equal("01", primeiro.Instancia.IndiceNN);
        Assert.Equal(new[] { 0, 1, 2 }, primeiro.Configuracao.DigitosNumOrd);
        Assert.Equal("02", segundo.Instancia.IndiceNN);
        Assert.Equal(new[] { 3, 4 }, segundo.Configuracao.DigitosNumOrd);
    }

    private sealed class ExibidorGravador : IExibidorDeRecusa
    {
        public List<(string Texto, TimeSpan? TempoLimite)> Exibidas { get; } = new();
        public void Exibir(string texto, TimeSpan? tempoLimite) => Exibidas.Add((texto, tempoLimite));
    }

    [Theory]
    [InlineData(new string[0], false, true, null)]
    [InlineData(new string[0], true, true, 8)]
    [InlineData(new[] { "--automatico" }, false, true, 8)]
    [InlineData(new[] { "--sem-janela" }, true, false, null)]
    public void RecusaEMostradaSoQuandoHaJanelaEComTempoLimiteNoInicioAutomatico(string[] flags, bool comTempoLimite, bool mostra, int? segundos)
    {
        var exibidor = new ExibidorGravador();
        var recusa = new Recusa("Filial não configurada", 2, "filial não configurada", comTempoLimite);

        int codigo = TratadorDeRecusa.Tratar(recusa, Argumentos.Analisar(flags), exibidor);

        Assert.Equal(2, codigo);
        if (!mostra)
        {
            Assert.Empty(exibidor.Exibidas);
            return;
        }
        var exibida = Assert.Single(exibidor.Exibidas);
        Assert.Equal("Filial não configurada", exibida.Texto);
        Assert.Equal(segundos is null ? null : TimeSpan.FromSeconds(segundos.Value), exibida.TempoLimite);
    }

    [Fact]
    public void SessaoDoMonitorEncerraUmaVezSoLiberandoAsFiliaisNoModoUnico()
    {
        var servicos = new EncerramentosGravados();
        var sessao = new SessaoDoMonitor(servicos);
        // With multiple monitors off, the registered branches go with the close request.
        sessao.Registrar(42, new[] { "01", "02" }, variosMonitores: false);

        // The second call must do nothing, so exactly one close request is sent.
        sessao.EncerrarUmaVez();
        sessao.EncerrarUmaVez();

        var pedido = Assert.Single(servicos.Pedidos);
        Assert.Equal(42, pedido.SessaoOid);
        Assert.Equal(new[] { "01", "02" }, pedido.Filiais);
        Assert.False(sessao.Aberta);
    }

    private sealed class EncerramentosGravados : IServicosDoMonitor
    {
        /// <summary>
        /// Only close requests are recorded; the other operations go to a plain fake.
        /// </summary>
        private readonly ServicosDoMonitorFalso _base = new();
        public List<PedidoDeEncerramento> Pedidos { get; } = new();
        public ResultadoServico<ProntidaoDaBase> VerificarProntidaoDaBase() => _base.VerificarProntidaoDaBase();
        public ResultadoServico<SessaoAberta> AbrirSessao(PedidoDeSessao pedido) => _base.AbrirSessao(pedido);
        public ResultadoServico<bool> EncerrarSessao(PedidoDeEncerramento pedido) { Pedidos.Add(pedido); return ResultadoServico<bool>.Ok(true); }
        public ResultadoServico<IReadOnlyList<ItemDaFila>> ListarFila(ConsultaDaFila consulta) => _base.ListarFila(consulta);
        public ResultadoServico<bool> ReservarLinha(long numOrd) => _base.ReservarLinha(numOrd);
        public ResultadoServico<DanfePreparado> PrepararDanfe(PedidoDePreparo pedido) => _base.PrepararDanfe(pedido);
        public ResultadoServico<bool> ConcluirLinha(long numOrd) => _base.ConcluirLinha(numOrd);
    }
}
