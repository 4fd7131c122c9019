namespace DradeLia.Wpf.Ciclo;

/// <summary>Contrato do que o ciclo informa para quem quiser acompanhar.</summary>
public interface IObservadorDoCiclo
{
    /// <summary>A fila foi carregada do servidor; cada item nasce em espera.</summary>
    void FilaCarregada(IReadOnlyList<DradeLia.Wpf.Servicos.ItemDaFila> itens);

    /// <summary>Um item mudou de situação.</summary>
    void SituacaoAlterada(DradeLia.Wpf.Servicos.ItemDaFila item, string situacao);

    /// <summary>O ciclo acabou.</summary>
    void CicloTerminado(MotivoDoFimDoCiclo motivo);

    /// <summary>A conexão caiu; outra tentativa fica agendada.</summary>
    void ConexaoPerdida(string mensagem, TimeSpan proximaTentativa);

    /// <summary>Voltou a conversar com o servidor.</summary>
    void ConexaoRestabelecida();

    /// <summary>A impressora configurada não existe ou não está disponível.</summary>
    void ImpressoraIndisponivel(string impressora) { }

    /// <summary>Substitui a impressora configurada pela impressora padrão do Windows.</summary>
    void ImpressoraSubstituidaPelaPadrao(string configurada, string padrao) { }

    /// <summary>Uma impressão foi concluída.</summary>
    void ImpressaoConcluida() { }
}

/// <summary>Observador que não faz nada; é o valor padrão do ciclo.</summary>
public sealed class ObservadorNulo : IObservadorDoCiclo
{
    /// <summary>
    /// One shared instance is enough because the class keeps no state.
    /// </summary>
    public static readonly ObservadorNulo Instancia = new();

    /// <summary>
    /// Only the five members without a default body are implemented. ImpressoraIndisponivel,
    /// ImpressoraSubstituidaPelaPadrao and ImpressaoConcluida use the interface's empty bodies,
    /// which can only be reached through an IObservadorDoCiclo reference.
    /// </summary>
    public void FilaCarregada(IReadOnlyList<DradeLia.Wpf.Servicos.ItemDaFila> itens) { }
    public void SituacaoAlterada(DradeLia.Wpf.Servicos.ItemDaFila item, string situacao) { }
    public void CicloTerminado(MotivoDoFimDoCiclo motivo) { }
    public void ConexaoPerdida(string mensagem, TimeSpan proximaTentativa) { }
    public void ConexaoRestabelecida() { }
}

/// <summary>O que sobrou depois do ciclo.</summary>
public sealed record ResultadoDoCiclo(
    MotivoDoFimDoCiclo Motivo,
    int Impressas,
    int Falhas,
    int NaoReservadas,
    string Mensagem = "",
    TimeSpan? EsperaAntesDeTentarDeNovo = null);
