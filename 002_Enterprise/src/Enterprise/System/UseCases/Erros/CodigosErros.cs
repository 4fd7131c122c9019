namespace Enterprise.UseCases.Erros;

/// <summary>
/// Códigos de erro usados pelos casos de uso (arquivos de mensagem em Erros/Exxxx-Eyyyy/&lt;codigo&gt;).
/// Parcial: cada parte acrescenta os códigos que usa.
/// </summary>
public static partial class CodigosErros
{
    /// <summary>
    /// Erro de validação genérico (mensagem em %mensagem).
    /// </summary>
    public const string E000A = "E000A";
}
