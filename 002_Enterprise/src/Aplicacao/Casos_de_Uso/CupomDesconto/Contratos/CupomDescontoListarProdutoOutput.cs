/*
 * One product row in a coupon product listing: code, reference and description, all held as
 * strings.
 */
namespace Enterprise.UseCases.CupomDesconto.Contratos
{
    public record CupomDescontoListarProdutoOutput
    {
        public string CodigoProduto { get; set; }
        public string Referencia { get; set; }
        public string Descricao { get; set; }
    }
}
