/*
 * Carries one formula row as a flat record: codes for the formula, color, collection, final
 * product, base and packaging, then fourteen fixed colorant slots, each a code paired with an
 * optional quantity.
 */
namespace Enterprise.UseCases.Tintometrico.Contratos;

/// <summary>
/// As a record with settable properties, two instances compare equal when every property, including
/// all colorant slots, holds equal values.
/// </summary>
public record  ListaFormulaOutputItem()
{
    public string CodigoFormula { get; set; }
    /// <summary>
    /// Unlike the code fields this is an int, so an unset value reads as 0 rather than null.
    /// </summary>
    public int SistemaTintometrico { get; set; }
    public string CodigoCor { get; set; }
    public string CodigoColecao { get; set; }
    public string CodigoProdutoFinal { get; set; }
    public string CodigoBase { get; set; }
    public string CodigoEmbalagem { get; set; }
    public string CodigoCorante1 { get; set; }
    /// <summary>
    /// A null quantity leaves a slot's amount unset; slots are separate properties, so a fifteenth
    /// colorant needs another code and quantity pair.
    /// </summary>
    public double? QuantidadeCorante1 { get; set; }
    public string CodigoCorante2 { get; set; }
    public double? QuantidadeCorante2 { get; set; }
    public string CodigoCorante3 { get; set; }
    public double? QuantidadeCorante3 { get; set; }
    public string CodigoCorante4 { get; set; }
    public double? QuantidadeCorante4 { get; set; }
    public string CodigoCorante5 { get; set; }
    public double? QuantidadeCorante5 { get; set; }
    public string CodigoCorante6 { get; set; }
    public double? QuantidadeCorante6 { get; set; }
    public string CodigoCorante7 { get; set; }
    public double? QuantidadeCorante7 { get; set; }
    public string CodigoCorante8 { get; set; }
    public double? QuantidadeCorante8 { get; set; }
    public string CodigoCorante9 { get; set; }
    public double? QuantidadeCorante9 { get; set; }
    public string CodigoCorante10 { get; set; }
    public double? QuantidadeCorante10 { get; set; }
    public string CodigoCorante11 { get; set; }
    public double? QuantidadeCorante11 { get; set; }
    public string CodigoCorante12 { get; set; }
    public double? QuantidadeCorante12 { get; set; }
    public string CodigoCorante13 { get; set; }
    public double? QuantidadeCorante13 { get; set; }
    public string CodigoCorante14 { get; set; }
    public double? QuantidadeCorante14 { get; set; }
    public string NaoCadastrado { get; set; }
}
