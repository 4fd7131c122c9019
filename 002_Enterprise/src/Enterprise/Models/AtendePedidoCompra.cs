/*
 * Row pairing an invoice item (NumeroNota, ItemNota) with a purchase order item (NumeroPedido,
 * ItemPedido) for one product. Quantity, price and cost are each kept as separate nullable note
 * and order values. Processado is a nullable timestamp, IdPreEntrada an optional link, and
 * PedidoFornecedor the navigation to the supplier order.
 */
using System;

namespace Enterprise.Models
{
    public class AtendePedidoCompra : BaseTabela
    {
        public int Oid { get; set; }
        public int? Tipo { get; set; }
        public int NumeroNota { get; set; }
        public string ItemNota { get; set; }
        public int NumeroPedido { get; set; }
        public string ItemPedido { get; set; }
        public string CodigoProduto { get; set; }
        public string Unidade { get; set; }
        public string Ocorrencia { get; set; }
        public string CodigoSenhaLiberacao { get; set; }
        public DateTime? Processado { get; set; }
        public decimal? QuantidadeNota { get; set; }
        public decimal? QuantidadePedido { get; set; }
        public decimal? PrecoNota { get; set; }
        public decimal? PrecoPedido { get; set; }
        public decimal? CustoNota { get; set; }
        public decimal? CustoPedido { get; set; }
        public int? IdPreEntrada { get; set; }

        public PedidoFornecedor PedidoFornecedor { get; set; }
    }
}
