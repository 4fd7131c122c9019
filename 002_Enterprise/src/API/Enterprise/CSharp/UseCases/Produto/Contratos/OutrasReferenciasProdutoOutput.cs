/*
 * Holds one alternative barcode string for a product in output data.
 */
namespace Enterprise.UseCases.Produto.Contratos
{
    public record OutrasReferenciasProdutoOutput
    {
        public string CodigoDeBarras { get; set; }
    }
}
