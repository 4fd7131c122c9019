/*
 * Shared test helpers: a per-test temporary folder that writes an ini file and deletes itself, a
 * scripted service double, and an observer that records cycle notifications as short strings. The
 * service double lets a test override single operations while every other call goes to a fake
 * preloaded with three queue items. It also records session requests and concluded order numbers
 * for later assertions. Tests elsewhere match the observer's text formats exactly, so those
 * strings must stay in step with the assertions.
 */
using DradeLia.Wpf.Ciclo;
using DradeLia.Wpf.Servicos;

namespace MonitorDeImpressaoDanfe.Tests;

/// <summary>Pasta temporária própria de cada teste, apagada no fim.</summary>
public sealed class PastaTemporaria : IDisposable
{
    public PastaTemporaria()
    {
        // A new GUID per instance keeps tests running in parallel from sharing, or deleting, each
        // other's folder.
        Caminho = Path.Combine(Path.GetTempPath(), "monitor-teste-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Caminho);
    }

    public string Caminho { get; }

    public string Arquivo(string nome) => Path.Combine(Caminho, nome);

    /// <summary>Grava um muConfigNFe.ini com as linhas dadas e devolve o caminho.</summary>
    public string Ini(params string[] linhas)
    {
        // Every call writes the same file name, so a second call in the same folder overwrites the
        // first.
        var caminho = Arquivo("muconfignfe.ini");
        // Lines are joined with CRLF and a trailing CRLF is added, so the last line ends like the
        // others; with no arguments the file holds a single CRLF.
        File.WriteAllText(caminho, string.Join("\r\n", linhas) + "\r\n");
        return caminho;
    }

    public void Dispose()
    {
        // Only IOException is caught, so a file still held open leaves the folder behind instead
        // of failing the test; any other exception still propagates.
        try { Directory.Delete(Caminho, recursive: true); } catch (IOException) { }
    }
}

/// <summary>
/// Os serviços falsos do programa com respostas trocáveis por operação, para os caminhos de
/// erro do início e do ciclo.
/// </summary>
public sealed class ServicosRoteirizados : IServicosDoMonitor
{
    /// <summary>
    /// Each instance gets its own fake with three queued items; tests inspect its Fila and
    /// Historico after the cycle to see what was consumed and recorded.
    /// </summary>
    public ServicosDoMonitorFalso Base { get; } = ServicosDoMonitorFalso.ComTresItensNaFila();

    /// <summary>
    /// When an override is left unset, the matching method falls through to Base; once set, it
    /// answers every call to that operation.
    /// </summary>
    public Func<ResultadoServico<ProntidaoDaBase>>? Prontidao { get; set; }
    public Func<PedidoDeSessao, ResultadoServico<SessaoAberta>>? Sessao { get; set; }
    public Func<ConsultaDaFila, ResultadoServico<IReadOnlyList<ItemDaFila>>>? Fila { get; set; }
    public Func<long, ResultadoServico<bool>>? Reserva { get; set; }
    public Func<PedidoDePreparo, ResultadoServico<DanfePreparado>>? Preparo { get; set; }

    public List<PedidoDeSessao> SessoesPedidas { get; } = new();
    public List<long> Concluidas { get; } = new();

    public ResultadoServico<ProntidaoDaBase> VerificarProntidaoDaBase() => Prontidao?.Invoke() ?? Base.VerificarProntidaoDaBase();

    public ResultadoServico<SessaoAberta> AbrirSessao(PedidoDeSessao pedido)
    {
        // The request is recorded before the override runs, so refused sessions also appear in
        // SessoesPedidas.
        SessoesPedidas.Add(pedido);
        return Sessao?.Invoke(pedido) ?? Base.AbrirSessao(pedido);
    }

    public ResultadoServico<bool> EncerrarSessao(PedidoDeEncerramento pedido) => Base.EncerrarSessao(pedido);

    public ResultadoServico<IReadOnlyList<ItemDaFila>> ListarFila(ConsultaDaFila consulta) => Fila?.Invoke(consulta) ?? Base.ListarFila(consulta);

    public ResultadoServico<bool> ReservarLinha(long numOrd) => Reserva?.Invoke(numOrd) ?? Base.ReservarLinha(numOrd);

    public ResultadoServico<DanfePreparado> PrepararDanfe(PedidoDePreparo pedido) => Preparo?.Invoke(pedido) ?? Base.PrepararDanfe(pedido);

    public ResultadoServico<bool> ConcluirLinha(long numOrd)
    {
        // Recorded before delegating, so the list holds every conclusion attempt in call order,
        // whatever Base answers.
        Concluidas.Add(numOrd);
        return Base.ConcluirLinha(numOrd);
    }

    public ResultadoServico<bool> RegistrarHistoricoDeImpressao(PedidoDeHistoricoDeImpressao pedido) => Base.RegistrarHistoricoDeImpressao(pedido);
}

/// <summary>Guarda o que o ciclo avisou.</summary>
public sealed class ObservadorGravador : IObservadorDoCiclo
{
    public List<string> Eventos { get; } = new();

    public void FilaCarregada(IReadOnlyList<ItemDaFila> itens) => Registrar($"fila {itens.Count}");
    public void SituacaoAlterada(ItemDaFila item, string situacao) => Registrar($"{item.NumOrd} {situacao}");
    public void CicloTerminado(MotivoDoFimDoCiclo motivo) => Registrar($"fim {motivo}");
    public void ConexaoPerdida(string mensagem, TimeSpan proximaTentativa) => Registrar($"conexão perdida {proximaTentativa.TotalSeconds}s");
    public void ConexaoRestabelecida() => Registrar("conexão restabelecida");
    public void ImpressaoConcluida() => Registrar("impressão concluída");
    public void ImpressoraIndisponivel(string impressora) => Registrar($"impressora indisponível {impressora}");
    public void ImpressoraSubstituidaPelaPadrao(string configurada, string padrao) => Registrar($"padrão {configurada}->{padrao}");

    private void Registrar(string evento)
    {
        // Adds are serialized by locking the list itself, so concurrent notifications cannot
        // interleave; the tests read it after the awaited cycle has returned.
        lock (Eventos) Eventos.Add(evento);
    }
}
