/*
 * Links a product to a similar one, each side given by internal code, product code and check
 * digit, under an int Id.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ProdutoSimilar
    {
        public string CodigoInterno { get; set; }
        public string CodigoInternoSimilar { get; set; }
        public string CodigoProduto { get; set; }
        public string CodigoProdutoSimilar { get; set; }
        public string DigitoVerificador { get; set; }
        public string DigitoVerificadorSimilar { get; set; }
        public int Id { get; set; }
    }
}
