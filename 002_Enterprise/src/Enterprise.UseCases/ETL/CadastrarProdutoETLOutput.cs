/*
 * Result record carrying one converted product contract, in ProdutoETLOutput form.
 */
using Enterprise.UseCases.ETL.Contratos;

namespace Enterprise.UseCases.ETL
{
    public record CadastrarProdutoETLOutput
    {
        public ProdutoETLOutput Produto { get; set; }
    }
}
