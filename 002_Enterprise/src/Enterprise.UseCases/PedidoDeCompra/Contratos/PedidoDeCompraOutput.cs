/*
 * Holds a purchase order's header fields, its items and its installments as a mutable record. Most
 * header fields are nullable, so unset values read as null rather than a default.
 */
using System;
using System.Collections.Immutable;

namespace Enterprise.UseCases.PedidoDeCompra.Contratos {
    public record PedidoDeCompraOutput
    {
        /// <summary>
        /// Not nullable, so an order without an assigned number reads 0.
        /// </summary>
        public int NumeroPedido { get; set; }
        public string? CodigoComprador { get; set; }
        public string? CodigoFilial { get; set; }
        public int? OidFornecedor { get; set; }
        public string? TPO { get; set; }
        public DateTime? DataPedido { get; set; }
        public DateTime? DataPrevisaoFaturamento { get; set; }
        public int? OidCondicaoPagamento { get; set; }
        public DateTime? DataPrevisaoEntrega { get; set; }
        public decimal? ValorFrete { get; set; }
        public string? Observacao { get; set; }
        public bool? Deposito { get; set; }
        /// <summary>
        /// Int16 limits the installment count to 32767.
        /// </summary>
        public Int16 QuantidadeParcelasGeradas { get; set; }
        public int? OidMoeda { get; set; }
        public bool? TipoFreteCIF { get; set; }
        public decimal? ValorPedido { get; set; }
        public DateTime? DataPrimeiroPagamento { get; set; }
        public string? FilialAbastecimento { get; set; }
        // itens do pedido de compra
        public ImmutableList<ItemPedidoFornecedorOutput> ItensPedido { get; set; }
        /// <summary>
        /// Declared nullable, so callers must tell a null list apart from an empty one.
        /// </summary>
        public ImmutableList<ParcelasFornecedorOutput>? Parcelas { get; set; }
    }
}
