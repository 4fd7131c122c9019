/*
 * Holds a branch, product code and quantity as public fields, not properties.
 */
namespace Enterprise.Datasets.Logistica;

public sealed class RegistroTotalizadorProdutoFilial
{
    public string filial;
    public string codigoProduto;
    public decimal quantidade;
}
