/*
 * Three strings linking a product code and a filial code to a ClasseLocal.
 */
using System;

namespace Enterprise.Models
{
    public class ProdutoLocalFilial
    {
        public string CodigoProduto { get; set; }
        public string CodigoFilial { get; set; }
        public string ClasseLocal { get; set; }
    }
}
