/*
 * Input record whose IdProdutoECommerce is a non-nullable int defaulting to 0, while OidPlataforma
 * and Id may stay null.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    public record ObterVariacaoInput
    {
        public int? OidPlataforma { get; set; }

        public int? Id { get; set; }

        public int IdProdutoECommerce { get; set; }

        public string Referencia { get; set; }
    }
}
