/*
 * Holds one note item's code, product code, product reference, quantity and weight.
 */
namespace Enterprise.UseCases.NotasFiscaisSaida;

public record ItensNota
{
    public int CodigoItem { get; set; }
    public string CodigoProduto { get; set; }
    public string ReferenciaProduto { get; set; }
    public decimal Quantidade { get; set; }
    public decimal Peso { get; set; }
}
