/*
 * Plain data holder for one order item, keyed by NumeroPedido and NumeroItem; CotacaoPerdida is
 * nullable, so an unset value stays apart from false.
 */
using System;

namespace Enterprise.Models
{
    public class ItemPedidoEmpenho
    {
        public int NumeroPedido { get; set; }
        public int NumeroItem { get; set; }
        public bool? CotacaoPerdida { get; set; }
        public int OrdemImpressao { get; set; }
        public decimal PrecoUnitarioNotaFiscal { get; set; }
        public decimal QuantidadeNotaFiscal { get; set; }
        public string TextoTecnico { get; set; }
        public string UnidadeNotaFiscal { get; set; }
    }
}
