/*
 * Extends BaseTabelaMasterEn with integer order, pesquisa and calculation keys, a product code, a
 * Valor amount and Pesquisa/TipoPesquisa references; it adds no logic of its own.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Composicao : BaseTabelaMasterEn
    {
        public string CodigoProduto { get; set; }
        public string Item { get; set; }
        public int NumeroOrdem { get; set; }
        public int NumeroPedido { get; set; }
        public int OidDetalheOrdem { get; set; }
        public int OidFornecedorColeta { get; set; }
        public int OidPesquisa { get; set; }
        public int OidTipoCalculo { get; set; }
        public int OidTipoPesquisa { get; set; }
        /// <summary>
        /// Reference object kept beside OidPesquisa; nothing here keeps the two equal.
        /// </summary>
        public Pesquisa Pesquisa { get; set; }
        public TipoPesquisa TipoPesquisa { get; set; }
        public decimal Valor { get; set; }
    }
}
