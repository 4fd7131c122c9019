/*
 * Join between an e-commerce product and category, with both ids and navigations and a nullable
 * Principal flag.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ProdutoCategoriaECommerce
    {
        public CategoriaECommerce CategoriaECommerce { get; set; }
        public int CategoriaECommerceId { get; set; }
        public int Id { get; set; }
        public bool? Principal { get; set; }
        public ProdutoECommerce ProdutoECommerce { get; set; }
        public int ProdutoECommerceId { get; set; }
    }
}
