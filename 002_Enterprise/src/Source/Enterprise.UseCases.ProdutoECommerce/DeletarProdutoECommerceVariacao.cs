/*
 * Output record reporting deletion through one flag; Excluido defaults to false.
 */
namespace Enterprise.UseCases.ProdutoECommerce
{
    public record DeletarProdutoECommerceVariacaoOutput
    {
        public bool Excluido { get; set; }
    }
}
