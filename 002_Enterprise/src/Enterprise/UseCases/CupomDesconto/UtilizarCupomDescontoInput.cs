/*
 * Carries one request to apply a coupon to a sale: the coupon id, the buyer's CpfCnpj, the selling
 * branch, the product references, and the sale's merchandise total and discount amount.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.CupomDesconto
{
    public record UtilizarCupomDescontoInput
    {
        public string CpfCnpj { get; set; }
        public int IdCupomDesconto { get; set; }
        public List<string> ReferenciasProdutos { get; set; }
        public string CodigoFilialVenda { get; set; }
        public decimal TotalMercadorias { get; set; }
        public decimal ValorTotalDesconto { get; set; }
        public string NumeroPedidoEcommerce { get; set; }
    }
}
