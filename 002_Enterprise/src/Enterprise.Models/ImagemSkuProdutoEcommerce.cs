/*
 * Has the same shape as the product image but is attached to a SKU through SkuProdutoECommerceId,
 * holding a catalogue URL or raw bytes plus a display order.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.Models
{
    public class ImagemSkuProdutoEcommerce : BaseTabela
    {
        [Key]
        public int Id { get; set; }
        public string UrlImagemCatalogo { get; set; }
        public int SkuProdutoECommerceId { get; set; }
        public SkuProdutoECommerce SkuProdutoECommerce { get; set; }
        public Byte[] Imagem { get; set; }
        public int Ordem { get; set; }
    }
}
