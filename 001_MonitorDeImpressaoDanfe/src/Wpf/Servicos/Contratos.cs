/*
 * Records that carry data between the WPF layer and the monitor's services, plus the interface
 * those services implement, where every operation returns a ResultadoServico wrapper. The
 * interface groups the database readiness check, opening and closing a session, and per-row queue
 * work: listing, reserving, preparing and concluding. Its history method has a default body that
 * returns Ok(true) without recording anything, so an implementation need not supply it.
 */
using Enterprise.UseCases.MonitorImpressaoDanfe;

namespace DradeLia.Wpf.Servicos;

/// <summary>
/// Only Modelo through NumNota are required; output type defaults to Pdf, raw content to null, and
/// the report code and layout message to empty strings.
/// </summary>
public sealed record DanfePreparado(
    string Modelo, int Vias, string Impressora, byte[] Pdf, string NumNota,
    TipoSaidaDanfe TipoSaida = TipoSaidaDanfe.Pdf,
    byte[]? ConteudoRaw = null,
    string CodigoRelatorio = "",
    string MensagemDoLeiaute = "");

/// <summary>
/// By default this describes a single copy that is not a Zebra label.
/// </summary>
public sealed record PedidoDeHistoricoDeImpressao(
    long NumOrd, EventoDoHistoricoDeImpressao Evento, string Impressora,
    bool EtiquetaZebra = false, int Vias = 1);

/// <summary>
/// UsuarioOid falls back to 1 when the caller omits it.
/// </summary>
public sealed record PedidoDeSessao(
    IReadOnlyList<string> Filiais, bool VariosMonitores, IReadOnlyList<int> FaixaNumOrd,
    string Estacao, string Executavel, int UsuarioOid = 1);

public sealed record SessaoAberta(long SessaoOid);
public sealed record PedidoDeEncerramento(long SessaoOid, IReadOnlyList<string> Filiais);
public sealed record ProntidaoDaBase(bool Pronta, string Faltando);

public interface IServicosDoMonitor
{
    ResultadoServico<ProntidaoDaBase> VerificarProntidaoDaBase();
    ResultadoServico<SessaoAberta> AbrirSessao(PedidoDeSessao pedido);
    ResultadoServico<bool> EncerrarSessao(PedidoDeEncerramento pedido);

    ResultadoServico<IReadOnlyList<ItemDaFila>> ListarFila(ConsultaDaFila consulta);
    ResultadoServico<bool> ReservarLinha(long numOrd);
    ResultadoServico<DanfePreparado> PrepararDanfe(PedidoDePreparo pedido);
    ResultadoServico<bool> ConcluirLinha(long numOrd);

    /// <summary>Grava no histórico a tentativa de impressão de um documento (avulsas ou fila).</summary>
    ResultadoServico<bool> RegistrarHistoricoDeImpressao(PedidoDeHistoricoDeImpressao pedido)
        => ResultadoServico<bool>.Ok(true);
}
