/*
 * Describes one sale returned by the search: header fields, money totals held as strings, and a
 * list of item records with each line's product, quantity and price values.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.Obra
{
    public record BuscarVendaAcompanhamentoObraOutput
    {
        public string Filial { get; set; }
        public DateTime? Data { get; set; }
        public int NumeroPedido { get; set; }
        public string Vendedor { get; set; }
        public string Cliente { get; set; }
        /// <summary>
        /// Unlike NumeroPedido, this is nullable, so a sale can carry no IdObra.
        /// </summary>
        public int? IdObra { get; set; }
        public string Obra { get; set; }
        public string TotalBruto { get; set; }
        public string TotalDespesas { get; set; }
        public string TotalDesconto { get; set; }
        public string TotalPedido { get; set; }
        /// <summary>
        /// Unlike the string totals above, this keeps the order total as a decimal number.
        /// </summary>
        public decimal TotalPedidoDecimal { get; set; }

        public List<ItemBuscarVendaAcompanhamentoObraOutput> Itens { get; set; }
    }

    public record ItemBuscarVendaAcompanhamentoObraOutput
    {
        public int Item { get; set; }
        public string CodigoProduto { get; set; }
        public string Produto { get; set; }
        /// <summary>
        /// Quantidade is the item's only decimal. Its prices and amounts are strings.
        /// </summary>
        public decimal Quantidade { get; set; }
        public string PrecoTabela { get; set; }
        public string PrecoVenda { get; set; }
        public string Despesas { get; set; }
        public string Desconto { get; set; }
        public string PrecoTotal { get; set; }
    }
}
