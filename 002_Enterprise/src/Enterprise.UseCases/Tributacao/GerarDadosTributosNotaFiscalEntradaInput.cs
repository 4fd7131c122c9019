/*
 * Carries three settable input values in a value-compared record.
 */
namespace Enterprise.UseCases.Tributacao;

public record GerarDadosTributosNotaFiscalEntradaInput
{
    public int NumeroDeOrdem { get; set; }
    public int NumeroItem { get; set; }
    /// <summary>
    /// Stays false unless set.
    /// </summary>
    public bool ComEmissao { get; set; }

}
