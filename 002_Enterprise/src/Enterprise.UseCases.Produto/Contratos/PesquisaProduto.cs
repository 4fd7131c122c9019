/*
 * Input and output contracts of the product search. The input carries the encrypted payload and
 * its signature, and the output gathers the product, offer, filial, logo, aggregated items and
 * similar products.
 */
namespace Enterprise.UseCases.Produto
{
    public class PesquisaProdutoInput
    {
        public string Dados { get; set; }
        public string Assinatura { get; set; }
    }

    public class PesquisaProdutoOutput
    {
        public string CodigoProduto { get; set; }
        public string AreaVenda { get; set; }
        public Filial? Filial { get; set; }
        public Enterprise.UseCases.Logotipo.Contratos.BuscarLogotipoOutput? LogoFilial { get; set; }
        public Produto? Produto { get; set; }
        public Oferta? Oferta { get; set; }
        public ProdutoAgregado[]? ProdutoAgregado { get; set; }
        public Similar[]? Similares { get; set; }
    }
}
