namespace DradeLia.Wpf.Infra;

/// <summary>
/// Onde fica o comando que inicia o monitor com o Windows (RN-30). As falhas sobem para
/// <see cref="InicioComWindows"/>, que as transforma em mensagem.
/// </summary>
public interface IRepositorioDeInicializacao
{
    /// <summary>O comando gravado, ou <c>null</c> quando não há.</summary>
    string? LerComando();

    void Gravar(string comando);

    void Remover();
}
