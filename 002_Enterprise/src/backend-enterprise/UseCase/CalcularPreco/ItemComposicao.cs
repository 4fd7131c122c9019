/*
 * Holds one composition entry, which the sibling use cases find and remove by OidTipoPesquisa. It
 * holds input values, calculated amounts, and expression logs. Defaults keep the strings non-null.
 */
namespace Enterprise.UseCases.CalcularPreco
{
  public class ItemComposicao
  {
    public int OidTipoPesquisa { get; set; }
    public decimal Valor { get; set; }
    public int OidCalculo { get; set; }
    public decimal ValorCalculado { get; set; }
    public decimal PercentualEquivalente { get; set; }
    public decimal ValorIcmsCalculado { get; set; }
    public decimal ValorStCalculado { get; set; }
    public decimal PercBaseCalcIpi { get; set; } = 1;
    public string LogIcmsExpressao { get; set; } = "";
    public string LogStExpressao { get; set; } = "";
    /// <summary>
    /// These four options are strings that default to "N", not booleans.
    /// </summary>
    public string FreteNaoInclusoImportacao { get; set; } = "N";
    public string FreteNaoIncluso { get; set; } = "N";
    public string SomarStSobreFreteNaoIncluso { get; set; } = "N";
    public string RecuperaPisCofins { get; set; } = "N";
  }
}
