/*
 * Mutable record holding search parameters: branch code, date range, order number and client and
 * seller lists.
 */
using System;
using System.Collections.Generic;

namespace  Enterprise.UseCases.Pedido
{
    public record ObterPedidosParaSimplesFaturamentoManualInput
    {
        public string CodigoFilial { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public int NumeroPedido { get; set; } 
        /// <summary>
        /// Record equality compares these lists by reference, so inputs with equal list contents
        /// differ.
        /// </summary>
        public List<string> Clientes { get; set; } 
        public List<string> Vendedores { get; set; } 
    }
}
