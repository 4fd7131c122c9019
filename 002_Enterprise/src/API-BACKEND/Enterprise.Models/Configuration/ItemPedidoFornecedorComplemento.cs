/*
 * Property bag complementing an order item, keyed by NumeroPedido and CodigoProduto, with contract
 * codes and their amounts; PercentualVpc, ValorBonificacao and ValorEqualizacao are nullable ints,
 * so null means not informed.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ItemPedidoFornecedorComplemento
    {
        public string CodigoProduto { get; set; }
        public string Contrato { get; set; }
        public string ContratoBonificacao { get; set; }
        public string ContratoEqualizacao { get; set; }
        public string ContratoVpc { get; set; }
        public int NumeroPedido { get; set; }
        public int? PercentualVpc { get; set; }
        public decimal QuantidadeAtendidaContrato { get; set; }
        public int? ValorBonificacao { get; set; }
        public int? ValorEqualizacao { get; set; }
    }
}
