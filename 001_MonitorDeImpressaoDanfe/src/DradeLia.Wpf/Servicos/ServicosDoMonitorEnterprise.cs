using Enterprise;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.MonitorImpressaoDanfe;
using UcAbrirSessao = Enterprise.UseCases.MonitorImpressaoDanfe
    .AbrirSessaoMonitorImpressaoDanfe;
using UcEncerrarSessao = Enterprise.UseCases.MonitorImpressaoDanfe
    .EncerrarSessaoMonitorImpressaoDanfe;
using UcListarFila = Enterprise.UseCases.MonitorImpressaoDanfe
    .ListarFilaImpressaoDanfe;
using UcIniciarImpressao = Enterprise.UseCases.MonitorImpressaoDanfe
    .IniciarImpressaoItemFilaDanfe;
using UcPrepararDanfe = Enterprise.UseCases.MonitorImpressaoDanfe
    .PrepararDanfeParaImpressao;
using UcConcluirImpressao = Enterprise.UseCases.MonitorImpressaoDanfe
    .ConcluirImpressaoItemFilaDanfe;
using Enterprise.UseCases.Relatorios;

namespace DradeLia.Wpf.Servicos;

/// <summary>
/// Parâmetros da impressão do DANFE: o logotipo em bytes e o <c>tipoLogotipo</c>
/// (padrão 2), a quantidade de casas decimais da quantidade e do valor unitário e o
/// usuário. Vale para todos os DANFEs da sessão.
/// </summary>
public sealed record ParametrosDoDanfe(
    byte[] Logotipo,
    int CasasDecimaisQuantidade,
    int UsuarioOid,
    int CasasDecimaisValorUnitario = 4,
    int TipoLogotipo = 2,
    // Resolve logotipo e tipoLogotipo POR CADA PEDIDO, pela filial da nota; ausente,
    // vale o logotipo estático destes parâmetros.
    Func<string, (byte[] Logotipo, int TipoLogotipo)>? LogotipoPorFilial = null)
{
    /// <summary>Padrão: sem logotipo, 4 casas decimais na quantidade, usuário 1.</summary>
    public static readonly ParametrosDoDanfe Padrao = new(
        Logotipo: null,
        CasasDecimaisQuantidade: 4,
        UsuarioOid: 1);
}

/// <summary>
/// Implementação real de <see cref="IServicosDoMonitor"/>: delega aos casos de uso do
/// domínio.
/// </summary>
/// <remarks>
/// Cada chamada abre um <see cref="EnterpriseDBContext"/> próprio e o descarta no fim — o
/// serviço é singleton e o contexto do EF não é seguro para compartilhar.
/// Exceções saem pelo <c>catch</c> do próprio serviço e viram
/// <see cref="ResultadoServico{T}"/> com falha.
/// </remarks>
public sealed class ServicosDoMonitorEnterprise : IServicosDoMonitor
{
    private readonly IRenderizadorDeRelatorio _renderizador;
    private ParametrosDoDanfe _parametros;
    private readonly Func<EnterpriseDBContext> _criarContexto;

    // A versão que cada impresso passa a carregar: capturada uma vez na construção.
    // Testes injetam o valor para não depender do executável do teste.
    private readonly string _versaoNoHistorico;

    public ServicosDoMonitorEnterprise(
        IRenderizadorDeRelatorio renderizador,
        ParametrosDoDanfe? parametros = null,
        Func<EnterpriseDBContext>? criarContexto = null,
        string? versaoDoAplicativo = null)
    {
        _renderizador = renderizador;
        _versaoNoHistorico = Infra.VersaoNoHistoricoDoPedido.Montar(
            versaoDoAplicativo ?? Infra.VersaoDoAplicativo.Atual);
        _parametros = parametros ?? ParametrosDoDanfe.Padrao;
        _criarContexto = criarContexto ?? (() => new ObterDBContext().Obter());
    }

    /// <summary>
    /// Troca os parâmetros depois da construção — o serviço é montado antes de a sessão
    /// abrir.
    /// </summary>
    public void DefinirParametros(ParametrosDoDanfe parametros) { _parametros = parametros; }

    // ------------------------------------------------------------------
    // Sondagem de conexão
    // ------------------------------------------------------------------

    /// <summary>
    /// Diz se o banco aceita conexão. Usada para distinguir ERRO de NEGÓCIO (banco
    /// respondendo) de DESCONEXÃO (banco fora do ar).
    /// </summary>
    private bool BancoResponde()
    {
        using var contexto = _criarContexto();
        return contexto.Database.CanConnect();
    }

    // ------------------------------------------------------------------
    // Contexto por chamada e a ponte para o contrato neutro
    // ------------------------------------------------------------------

    /// <summary>
    /// Abre um contexto, executa o use case e converte o resultado. Exceções viram
    /// resultado de falha aqui — a implementação real nunca propaga.
    /// </summary>
    private ResultadoServico<TDestino> Chamar<TOrigem, TDestino>(
        Func<EnterpriseDBContext, ResultadoOperacao<TOrigem>> chamada,
        Func<TOrigem, TDestino> projetar)
    {
        try
        {
            using var contexto = _criarContexto();
            return ConversorDeResultados.Converter(chamada(contexto), projetar, BancoResponde);
        }
        catch (Exception excecao)
        {
            return ConversorDeResultados.DeExcecao<TDestino>(excecao);
        }
    }

    // ------------------------------------------------------------------
    // IServicosDoMonitor
    // ------------------------------------------------------------------

    /// <summary>
    /// Somente leitura: verifica se a base está pronta para o monitor.
    /// </summary>
    public ResultadoServico<ProntidaoDaBase> VerificarProntidaoDaBase()
    {
        try
        {
            using var contexto = _criarContexto();

            var output = new VerificarProntidaoMonitorImpressaoDanfe().Executar(
                new VerificarProntidaoMonitorImpressaoDanfe.Input(), contexto);

            return ConversorDeResultados.ConverterProntidao(output, BancoResponde);
        }
        catch (Exception excecao)
        {
            return ConversorDeResultados.DeExcecao<ProntidaoDaBase>(excecao);
        }
    }

    public ResultadoServico<SessaoAberta> AbrirSessao(PedidoDeSessao pedido) =>
        Chamar(contexto => new UcAbrirSessao().Executar(
                   new UcAbrirSessao.Input
                   {
                       Filiais = [.. pedido.Filiais],
                       VariosMonitores = pedido.VariosMonitores,
                       FaixaNumOrd = [.. pedido.FaixaNumOrd],
                       UsuarioOid = pedido.UsuarioOid,
                       Estacao = pedido.Estacao,
                       Executavel = pedido.Executavel
                   },
                   contexto, new TransactionContext()),
               o => new SessaoAberta(o.SessaoOid));

    public ResultadoServico<bool> EncerrarSessao(PedidoDeEncerramento pedido) =>
        Chamar(contexto => new UcEncerrarSessao().Executar(
                   new UcEncerrarSessao.Input
                   {
                       // Input só carrega int; o SessaoOid do pedido é long.
                       SessaoOid = checked((int)pedido.SessaoOid),
                       Filiais = [.. pedido.Filiais]
                   },
                   contexto, new TransactionContext()),
               o => o.Encerrada);

    public ResultadoServico<IReadOnlyList<ItemDaFila>> ListarFila(ConsultaDaFila consulta) =>
        Chamar<UcListarFila.Output, IReadOnlyList<ItemDaFila>>(contexto => new UcListarFila().Executar(
                   new UcListarFila.Input
                   {
                       Filiais = [.. consulta.Filiais],
                       DigitosNumOrd = [.. consulta.DigitosNumOrd]
                   },
                   contexto),
               o => o.Itens.Select(i => new ItemDaFila(
                   i.Filial,
                   i.NumOrd,
                   i.Formato ?? string.Empty,
                   i.ImpressoraDestino ?? string.Empty,
                   i.Origem ?? string.Empty,
                   i.NumNota ?? string.Empty,
                   i.Serie ?? string.Empty,
                   i.DescricaoFormato ?? string.Empty,
                   i.DescricaoOrigem ?? string.Empty))
               .ToList());

    public ResultadoServico<bool> ReservarLinha(long numOrd) =>
        Chamar(contexto => new UcIniciarImpressao().Executar(
                   new UcIniciarImpressao.Input { NumOrd = checked((int)numOrd) },
                   contexto, new TransactionContext()),
               o => o.Reservado);

    public ResultadoServico<DanfePreparado> PrepararDanfe(PedidoDePreparo pedido)
    {
        // O logotipo e o tipoLogotipo são POR FILIAL quando os parâmetros trazem o
        // resolvedor; sem ele, vale o logotipo estático.
        var (logotipo, tipoLogotipo) = _parametros.LogotipoPorFilial?.Invoke(pedido.Filial)
                            ?? (_parametros.Logotipo, _parametros.TipoLogotipo);

        return Chamar(contexto => new UcPrepararDanfe().Executar(
                       MontarEntradaDoPreparo(pedido, logotipo, tipoLogotipo),
                       contexto, new TransactionContext()),
                   o => new DanfePreparado(
                       o.Modelo.ToString(),
                       o.Vias,
                       o.Impressora ?? string.Empty,
                       o.Pdf ?? [],
                       o.NumNota ?? string.Empty,
                       o.TipoSaida,
                       o.ConteudoRaw,
                       o.CodigoRelatorio ?? string.Empty,
                       o.MensagemDoLeiaute ?? string.Empty));
    }

    internal UcPrepararDanfe.Input MontarEntradaDoPreparo(
        PedidoDePreparo pedido, byte[] logotipo, int tipoLogotipo) =>
        new()
        {
            NumOrd = checked((int)pedido.NumOrd),
            Formato = pedido.Formato,
            Origem = pedido.Origem,
            ImpressoraDestino = pedido.ImpressoraDestino,
            ImpressoraPadrao = pedido.ImpressoraPadrao,
            ImpressoraPadraoPaisagem = pedido.ImpressoraPadraoPaisagem,
            NumeroDeVias = pedido.NumeroDeVias,
            Renderizador = _renderizador,
            Logotipo = logotipo,
            TipoLogotipo = tipoLogotipo,
            CasasDecimaisQuantidade = _parametros.CasasDecimaisQuantidade,
            CasasDecimaisValorUnitario = _parametros.CasasDecimaisValorUnitario,
            UsuarioOid = _parametros.UsuarioOid,
            VersaoDoAplicativo = _versaoNoHistorico
        };

    public ResultadoServico<bool> RegistrarHistoricoDeImpressao(PedidoDeHistoricoDeImpressao pedido) =>
        Chamar(contexto => new RegistrarHistoricoImpressaoDanfe().Executar(
                   MontarEntradaDoHistorico(pedido),
                   contexto, new TransactionContext()),
               o => o.LinhasGravadas > 0);

    internal RegistrarHistoricoImpressaoDanfe.Input MontarEntradaDoHistorico(
        PedidoDeHistoricoDeImpressao pedido) =>
        new()
        {
            // Input só carrega int; o NumOrd do pedido é long.
            NumOrd = checked((int)pedido.NumOrd),
            Evento = pedido.Evento switch
            {
                EventoDoHistoricoDeImpressao.Concluida =>
                    RegistrarHistoricoImpressaoDanfe.EventoDeImpressao.Concluida,
                EventoDoHistoricoDeImpressao.FilaInacessivel =>
                    RegistrarHistoricoImpressaoDanfe.EventoDeImpressao.FilaInacessivel,
                _ => RegistrarHistoricoImpressaoDanfe.EventoDeImpressao.Falha
            },
            Impressora = pedido.Impressora,
            EtiquetaZebra = pedido.EtiquetaZebra,
            Vias = pedido.Vias,
            UsuarioOid = _parametros.UsuarioOid
        };

    public ResultadoServico<bool> ConcluirLinha(long numOrd) =>
        Chamar(contexto => new UcConcluirImpressao().Executar(
                   new UcConcluirImpressao.Input { NumOrd = checked((int)numOrd) },
                   contexto, new TransactionContext()),
               o => o.Removido);
}
