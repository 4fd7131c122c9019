/*
 * Carries one sale recorded at a cash register: order, origin document and cash register ids,
 * branch code, sale date and user, total and freight amounts, status and receivable texts, revenue
 * source, and navigation to its order.
 */
using System;

namespace Enterprise.Models
{
    public class VendaRegistradaCaixa
    {
        public int NumeroOrdem { get; set; }
        public int NumeroPedido { get; set; }
        public int OidDocumentoOrigem { get; set; }
        public string CodigoFilial { get; set; }
        public int OidCaixa { get; set; }
        public DateTime DataVenda { get; set; }
        public string UsuarioVenda { get; set; }
        public decimal TotalVenda { get; set; }
        public string Receber { get; set; }
        public int OidCondicaoPagamentoPosterior { get; set; }
        public string Situacao { get; set; }
        public decimal FreteOrcamento { get; set; }
        public string NumeroFrete { get; set; }
        public int IdFonteReceita { get; set; }
        public Pedido Pedido { get; set; }
    }
}
