/*
 * Request body for registering a product in a branch; Newtonsoft.Json ignores the user and product
 * codes, so the caller must fill them.
 */
namespace Enterprise.UseCases.Produto
{
    public record CadastrarFilialProdutoInput
    {
        [Newtonsoft.Json.JsonIgnore]
        public int OidUsuario { get; set; }

        public string CodigoFilial { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string CodigoProduto { get; set; }

        public decimal QtdeEstoqueMinimo { get; set; }

        public decimal QtdeEstoqueMaximo { get; set; }

        public decimal QtdeMinimaCompra { get; set; }

        public string TipoEntrega { get; set; }
    }
}
