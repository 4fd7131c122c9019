/*
 * Plain product image record tied to a product code, with the image content as text, a file name,
 * an order and a video flag.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Enterprise.Models
{
    public class ImagemProduto
    {
        public string CodigoProduto { get; set; }
        public string ImagemDoProduto { get; set; }
        public string NomeDaImagem { get; set; }
        public int? Ordem { get; set; }
        public int Id { get; set; }
        public bool? Video { get; set; }
    }
}
