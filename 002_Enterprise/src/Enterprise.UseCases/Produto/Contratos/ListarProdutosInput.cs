/*
 * Input filters for the product listing: classification id, supplier oids, and code or description
 * text.
 */
namespace Enterprise.UseCases.Produto
{
    public class ListarProdutosInput
    {
        public int? IdClassificacao { get; set; }

        public List<int>? OidsFornecedores { get; set; }

        public string? CodigoDescricao { get; set; }
    }
}
