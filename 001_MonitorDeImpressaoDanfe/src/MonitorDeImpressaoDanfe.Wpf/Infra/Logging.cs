namespace DradeLia.Wpf.Infra;

/// <summary>Registro mínimo do monitor (RN-28).</summary>
public interface ILogDoMonitor
{
    void Info(string mensagem);

    void Aviso(string mensagem);

    void Erro(string mensagem, Exception? excecao = null);

    /// <summary>
    /// Arquivo físico em que a janela principal e o botão abrir log lêem quando existir
    /// um log em arquivo. Sem logging em arquivo, retorna <c>null</c>.
    /// </summary>
    string? CaminhoDoArquivoAtual => null;
}

/// <summary>
/// Discards everything. Used as the default so callers never check the log for null.
/// </summary>
public sealed class LogNulo : ILogDoMonitor
{
    public static readonly LogNulo Instancia = new();

    public void Info(string mensagem)
    {
    }

    public void Aviso(string mensagem)
    {
    }

    public void Erro(string mensagem, Exception? excecao = null)
    {
    }
}
