/*
 * Runs the cycle and the Enterprise service adapter against a SQLite database file made per test,
 * selected through environment variables before any context is obtained. The constructor seeds two
 * invoices and two queue rows, for branches 01 and 02. In the cycle test only PDF preparation is
 * replaced by a canned document, so listing, reserving and concluding run through the real use
 * cases. Other tests cover reservation conflicts, history text building and preparation validation
 * codes. The class sits in a collection with parallelization disabled because the environment
 * variables are process-wide.
 */
using DradeLia.Wpf.Ciclo;
using DradeLia.Wpf.Configuracao;
using DradeLia.Wpf.Impressao;
using DradeLia.Wpf.Servicos;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace MonitorDeImpressaoDanfe.Tests;

/// <summary>
/// Os casos de uso do Enterprise que o ciclo chama, pelo ServicosDoMonitorEnterprise, no
/// substituto SQLite (DB_PROVIDER=sqlite), com o contexto obtido como o programa o obtém.
/// </summary>
/// <remarks>
/// O PDF do DANFE sai dos datasets (ExecutarSQL sobre SqlConnection, só SQL Server) e do Jasper:
/// no ciclo completo, o preparo recebe o DANFE que esse trecho entregaria; a parte do preparo que
/// roda sem o SQL Server (as validações) é testada à parte.
/// </remarks>
[Collection("ambiente")]
public class CicloNoEnterpriseTests : IDisposable
{
    private readonly string _arquivo;

    public CicloNoEnterpriseTests()
    {
        // xUnit builds a new instance for each test, so each test gets its own file seeded with
        // the same two rows.
        _arquivo = Path.Combine(Path.GetTempPath(), $"monitor-teste-{Guid.NewGuid():N}.db");
        // Set before the first context is obtained below, so that context and every later one in
        // the test are built for SQLite on this file.
        Environment.SetEnvironmentVariable("DB_PROVIDER", "sqlite");
        Environment.SetEnvironmentVariable("DB_NAME", _arquivo);
        Environment.SetEnvironmentVariable("AUTENTICACAO_USUARIO", "NENHUM");

        using var dbContext = new ObterDBContext().Obter();
        // Só as tabelas que o monitor lê: as notas entram sem cliente, transportadora e complementos.
        dbContext.Database.OpenConnection();
        dbContext.Database.ExecuteSqlRaw("PRAGMA foreign_keys = OFF");
        dbContext.NotasFiscaisSaidas.Add(ComTextosVazios(new NotaFiscalSaida { NumeroOrdem = 1001, NumeroNota = "000501", Serie = "1", CodigoFilial = "01", TPO = "5102" }));
        dbContext.NotasFiscaisSaidas.Add(ComTextosVazios(new NotaFiscalSaida { NumeroOrdem = 1002, NumeroNota = "000502", Serie = "1", CodigoFilial = "02", TPO = "5102" }));
        // Both queue rows start with Status 0 and reuse the invoices' order numbers; only 1001
        // belongs to the branch the cycle test monitors.
        dbContext.FilaImpressaoDanfe.Add(new FilaImpressaoDanfe { NumeroOrdem = 1001, Filial = "01", Formato = "1", ImpressoraDestino = "HP-Expedicao", Origem = "T", Status = 0 });
        dbContext.FilaImpressaoDanfe.Add(new FilaImpressaoDanfe { NumeroOrdem = 1002, Filial = "02", Formato = "1", ImpressoraDestino = "HP-Loja2", Origem = "T", Status = 0 });
        dbContext.SaveChanges();
    }

    /// <summary>As colunas de texto obrigatórias da nota que o teste não usa ficam vazias.</summary>
    private static T ComTextosVazios<T>(T entidade)
    {
        // Only writable string properties that are still null are filled, so the values set in the
        // initializers survive; properties are read from the static type T.
        foreach (var propriedade in typeof(T).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
            if (propriedade.GetValue(entidade) is null) propriedade.SetValue(entidade, "");
        return entidade;
    }

    public void Dispose()
    {
        // Pooled SQLite connections keep the file open, so the pools are cleared first to let
        // File.Delete remove it.
        SqliteConnection.ClearAllPools();
        File.Delete(_arquivo);
    }

    /// <summary>O preparo entrega o DANFE que os datasets e o Jasper produziriam para a linha.</summary>
    private sealed class PreparoEntregue : IServicosDoMonitor
    {
        private readonly ServicosDoMonitorEnterprise _enterprise;
        public PreparoEntregue(ServicosDoMonitorEnterprise enterprise) => _enterprise = enterprise;
        public List<PedidoDePreparo> Pedidos { get; } = new();

        public ResultadoServico<DanfePreparado> PrepararDanfe(PedidoDePreparo pedido)
        {
            // Each request is kept so the test can check which row and which default printer
            // reached preparation; the canned result always names the request's own destination
            // printer.
            Pedidos.Add(pedido);
            return ResultadoServico<DanfePreparado>.Ok(new DanfePreparado("Retrato", 1, pedido.ImpressoraDestino,
                ServicosDoMonitorFalso.PdfDeUmaPagina("DANFE " + pedido.NumOrd), "000501", CodigoRelatorio: "R0053"));
        }

        public ResultadoServico<ProntidaoDaBase> VerificarProntidaoDaBase() => _enterprise.VerificarProntidaoDaBase();
        public ResultadoServico<SessaoAberta> AbrirSessao(PedidoDeSessao pedido) => _enterprise.AbrirSessao(pedido);
        public ResultadoServico<bool> EncerrarSessao(PedidoDeEncerramento pedido) => _enterprise.EncerrarSessao(pedido);
        public ResultadoServico<IReadOnlyList<ItemDaFila>> ListarFila(ConsultaDaFila consulta) => _enterprise.ListarFila(consulta);
        public ResultadoServico<bool> ReservarLinha(long numOrd) => _enterprise.ReservarLinha(numOrd);
        public ResultadoServico<bool> ConcluirLinha(long numOrd) => _enterprise.ConcluirLinha(numOrd);
        public ResultadoServico<bool> RegistrarHistoricoDeImpressao(PedidoDeHistoricoDeImpressao pedido) => _enterprise.RegistrarHistoricoDeImpressao(pedido);
    }

    /// <summary>
    /// Branch 01 only, with a default DANFE printer and user oid 5; the cycle test expects that
    /// default on the preparation request while the job goes to the row's own printer.
    /// </summary>
    private static ConfiguracaoDoMonitor ConfiguracaoDaFilial01() =>
        LeitorMuConfigNfe.Interpretar(ArquivoIni.Interpretar(System.Text.Encoding.UTF8.GetBytes(
            "[FILIALNFE]\r\nFilial=01\r\n[IMPRESSAO]\r\nDanfe=HP-Padrao\r\n[MONITOR]\r\nUsuarioOid=5\r\n")));

    [Fact]
    public async Task CicloLevaALinhaDaFilaAteAConclusaoPelosCasosDeUsoDoEnterprise()
    {
        var enterprise = new ServicosDoMonitorEnterprise(renderizador: null, new ParametrosDoDanfe(null, 4, 5), versaoDoAplicativo: "1.2.3");
        var servicos = new PreparoEntregue(enterprise);
        var impressor = new ImpressorDeDanfeFalso();
        var ciclo = new CicloDoMonitor(servicos, impressor, ConfiguracaoDaFilial01());

        var resultado = await ciclo.ExecutarCicloAsync(CancellationToken.None);

        Assert.Equal(MotivoDoFimDoCiclo.Completo, resultado.Motivo);
        // One print only: 1002 belongs to branch 02 and is never listed for this configuration.
        Assert.Equal(1, resultado.Impressas);
        var pedido = Assert.Single(servicos.Pedidos);
        Assert.Equal(1001, pedido.NumOrd);
        Assert.Equal("HP-Padrao", pedido.ImpressoraPadrao);
        Assert.Equal("HP-Expedicao", Assert.Single(impressor.Impressoes).Impressora);
        // A fresh context reads the table after the cycle, showing the concluded row was removed
        // from the file, not just from memory.
        using var dbContext = new ObterDBContext().Obter();
        // A linha da filial 01 foi concluída (saiu da fila); a da filial 02 é de outro monitor.
        Assert.Equal(new[] { 1002 }, dbContext.FilaImpressaoDanfe.Select(f => f.NumeroOrdem).ToArray());
        // O histórico (INSERT por ExecutarSQL, só SQL Server) não impede a conclusão; os textos que
        // ele gravaria estão no teste abaixo.
    }

    [Fact]
    public void LinhaReservadaNaoEEntregueDeNovoNemReservadaPorOutroMonitor()
    {
        // Two adapter instances over the same file act as two monitors competing for the same row.
        var primeiro = new ServicosDoMonitorEnterprise(renderizador: null);
        var segundo = new ServicosDoMonitorEnterprise(renderizador: null);

        var reserva = primeiro.ReservarLinha(1001);
        var reservaDoOutro = segundo.ReservarLinha(1001);
        // Listing through the second instance with both branches still omits 1001, because the
        // first instance reserved it.
        var fila = segundo.ListarFila(new ConsultaDaFila(new[] { "01", "02" }, Array.Empty<int>()));
        var inexistente = segundo.ReservarLinha(9999);

        // Losing the race is a successful call with Valor false, which differs from an error; an
        // unknown order number is an error carrying its own code.
        Assert.True(reserva.Sucesso && reserva.Valor);
        Assert.True(reservaDoOutro.Sucesso);
        Assert.False(reservaDoOutro.Valor);
        Assert.Equal(new long[] { 1002 }, fila.Valor.Select(i => i.NumOrd));
        Assert.Equal("HP-Loja2", fila.Valor[0].ImpressoraDestino);
        Assert.False(inexistente.Sucesso);
        Assert.Equal("E001F", inexistente.CodigoErro);
    }

    /// <summary>
    /// The concluded case with two copies yields two texts with the same prefix; each failure case
    /// with one copy yields a reason text followed by a problem text naming the printer, and the
    /// zebra parameter switches the wording to the simplified DANFE.
    /// </summary>
    [Theory]
    [InlineData(EventoDoHistoricoDeImpressao.Concluida, false, 2, new[] { "Impressão da DANFE. Impressora: HP-Expedicao [", "Impressão da DANFE. Impressora: HP-Expedicao [" })]
    [InlineData(EventoDoHistoricoDeImpressao.Falha, true, 1, new[] { "Não foi possível realizar a impressão da Danfe Simplificada", "Problemas na impressão da DANFE Simplificada. Impressora: HP-Expedicao [" })]
    [InlineData(EventoDoHistoricoDeImpressao.FilaInacessivel, false, 1, new[] { "Não foi possível acessar a fila de impressão.", "Problemas na impressão da DANFE. Impressora: HP-Expedicao [" })]
    public void HistoricoDoCicloViraOsTextosDoHistoricoDaNota(EventoDoHistoricoDeImpressao evento, bool zebra, int vias, string[] inicios)
    {
        var servicos = new ServicosDoMonitorEnterprise(renderizador: null, new ParametrosDoDanfe(null, 4, 5));

        var entrada = servicos.MontarEntradaDoHistorico(new PedidoDeHistoricoDeImpressao(1001, evento, "HP-Expedicao", zebra, vias));
        // The adapter only builds the input and the static text builder is called directly, so no
        // database write takes part.
        var textos = Enterprise.UseCases.MonitorImpressaoDanfe.RegistrarHistoricoImpressaoDanfe.MontarTextos(entrada);

        Assert.Equal(1001, entrada.NumOrd);
        // No ini is loaded here; the 5 matches the last ParametrosDoDanfe argument passed above.
        Assert.Equal(5, entrada.UsuarioOid);
        Assert.Equal(inicios.Length, textos.Count);
        for (int i = 0; i < inicios.Length; i++) Assert.StartsWith(inicios[i], textos[i]);
    }

    /// <summary>
    /// An order number with no invoice and a zero order number get different codes; both must be
    /// plain refusals, not lost-connection results, which in the cycle would end it instead of
    /// failing just the row.
    /// </summary>
    [Theory]
    [InlineData(9999, "E0020")]
    [InlineData(0, "E000A")]
    public void PreparoDeNotaInexistenteOuNumOrdInvalidoEhRecusadoComOErroDoCaso(long numOrd, string codigo)
    {
        // The renderer does no work and returns an empty PDF; the test only looks at the
        // validation outcome.
        var servicos = new ServicosDoMonitorEnterprise(new RenderizadorDeTeste());

        var preparo = servicos.PrepararDanfe(new PedidoDePreparo(numOrd, "1", "T", "", "HP", 1, "01"));

        Assert.False(preparo.Sucesso);
        Assert.False(preparo.ConexaoPerdida);
        Assert.Equal(codigo, preparo.CodigoErro);
    }

    private sealed class RenderizadorDeTeste : Enterprise.UseCases.Relatorios.IRenderizadorDeRelatorio
    {
        public string DiretorioDosModelos => Path.GetTempPath();
        public string PastaDeTrabalho => Path.GetTempPath();
        public Enterprise.ResultadoOperacao<byte[]> RenderizarPdf(string guidRelatorio) => Enterprise.ResultadoOperacao<byte[]>.Sucesso(Array.Empty<byte>());
    }
}

/// <summary>
/// Tests in this collection run one at a time, which the process-wide environment setup above
/// depends on.
/// </summary>
[CollectionDefinition("ambiente", DisableParallelization = true)]
public class ColecaoAmbiente { }
