using DradeLia.Wpf.Configuracao;

namespace DradeLia.Wpf.Infra;

/// <summary>
/// O que o <see cref="InicializadorDoMonitor"/> devolve: a recusa, ou a configuração lida, a
/// instância (mutex) adquirida e a sessão aberta no banco. Descartar libera o mutex.
/// </summary>
public sealed class ResultadoDaInicializacao : IDisposable
{
    /// <summary>Motivo de o monitor não poder seguir; <c>null</c> quando o início deu certo.</summary>
    public Recusa? Recusa { get; init; }

    public ConfiguracaoDoMonitor Configuracao { get; init; } = new();

    /// <summary>A posição (01..10) que este processo ocupa na máquina. Só existe sem recusa.</summary>
    public InstanciaUnica Instancia { get; init; } = null!;

    /// <summary>OID da sessão aberta pela UC-06.</summary>
    public long SessaoOid { get; init; }

    public void Dispose() => Instancia?.Dispose();
}
