namespace DradeLia.Wpf.Configuracao;

/// <summary>Os dados a gravar não passaram em <see cref="ValidadorDeConfiguracao" />.</summary>
public sealed class ConfiguracaoInvalidaException : Exception
{
    public ConfiguracaoInvalidaException(string mensagem) : base(mensagem)
    {
    }
}
