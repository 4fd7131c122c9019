/*
 * Data holder pairing an Id and Ordem with a URL string and raw bytes in Imagem.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    public class ImagemProdutoECommerceOutput
    {
        public int Id { get; set; }

        public int Ordem { get; set; }

        public string UrlImagemCatalogo { get; set; }

        public byte[] Imagem { get; set; }
    }
}
