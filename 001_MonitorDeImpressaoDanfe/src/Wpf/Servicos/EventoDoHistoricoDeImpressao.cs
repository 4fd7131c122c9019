namespace DradeLia.Wpf.Servicos;

/// <summary>
/// O que aconteceu na tentativa de impressão, para o histórico da nota. Os nomes seguem
/// <c>RegistrarHistoricoImpressaoDanfe.EventoDeImpressao</c>.
/// </summary>
public enum EventoDoHistoricoDeImpressao
{
    /// <summary>A impressão saiu.</summary>
    Concluida,

    /// <summary>A impressão falhou.</summary>
    Falha,

    /// <summary>A fila da impressora (caminho ou compartilhamento) não pôde ser acessada.</summary>
    FilaInacessivel,
}
