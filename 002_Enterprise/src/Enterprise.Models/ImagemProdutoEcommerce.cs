/*
 * Keeps one e-commerce product image, either as a catalogue URL or as raw bytes, ordered by Ordem
 * and linked to its ProdutoECommerce.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.Models
{
    public class ImagemProdutoEcommerce : BaseTabela
    {
        [Key]
        public int Id { get; set; }
        public string UrlImagemCatalogo { get; set; }
        public int ProdutoECommerceId { get; set; }
        public ProdutoECommerce ProdutoECommerce { get; set; }
        public Byte[] Imagem { get; set; }
        public int Ordem { get; set; }
    }
}
