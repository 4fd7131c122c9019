/*
 * Data class linking a product code to a vehicle model over the years AnoInicial to AnoFinal.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ProdutoAplicacaoVeiculo
    {
        public int AnoFinal { get; set; }
        public int AnoInicial { get; set; }
        public string CodigoProduto { get; set; }
        public string ModeloVeiculo { get; set; }
    }
}
