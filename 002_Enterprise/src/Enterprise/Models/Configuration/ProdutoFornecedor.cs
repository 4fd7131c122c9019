/*
 * Associates an int CodigoFornecedor with the product code strings, DescricaoFornecedor and a
 * DigitoVerificador, with no logic of its own.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ProdutoFornecedor
    {
        public int CodigoFornecedor { get; set; }
        public string CodigoInterno { get; set; }
        public string CodigoProduto { get; set; }
        public string DescricaoFornecedor { get; set; }
        public string DigitoVerificador { get; set; }
    }
}
