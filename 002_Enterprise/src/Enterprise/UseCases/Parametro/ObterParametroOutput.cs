/*
 * Holds a parameter's value and descriptive fields, and reads its on/off state from Valor's first
 * character, ignoring case.
 */
namespace Enterprise.UseCases.Parametro;

public record ObterParametroOutput
{
    public string? Valor { get; set; }
    public int OidTipoParametro { get; set; }
    public int OidItem { get; set; }
    public string? TipoParametro { get; set; }
    public string? Nome { get; set; }
    public string? NomeInterno { get; set; }
    public int OidAditivo { get; set; }

    public string? ValorTexto => Valor;

    /// <summary>
    /// A null or empty Valor makes Ativado and DesativadoExplicito false and Desativado true.
    /// </summary>
    public bool Ativado() => Valor?[..System.Math.Min(1, Valor.Length)].ToUpper() == "S";
    public bool Desativado() => Valor?[..System.Math.Min(1, Valor.Length)].ToUpper() != "S";
    public bool DesativadoExplicito() => Valor?[..System.Math.Min(1, Valor.Length)].ToUpper() == "N";
}
