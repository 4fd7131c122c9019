/*
 * Data for a product offered together with another, with its price kept as text.
 */
namespace Enterprise.UseCases.Produto
{
    public record ProdutoAgregado
    {
        public string CodigoProdutoSugerido { get; set; }
        public string DescricaoProdutoSugerido { get; set; }
        public string Unidade { get; set; }
        public string Preco { get; set; }
    }
}
