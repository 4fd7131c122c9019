/*
 * Lot movement line: branch code and Filial object, order number, product, internal lot, deposit,
 * item references and nullable Quantidade, with the related LoteProduto. Atualizado is bool?, so
 * null differs from false.
 */
using Enterprise.DB;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models
{
    public class MovimentacaoLoteProduto
    {
        public string CodigoFilial { get; set; }
        public Filial Filial { get; set; }
        public int NumeroOrdem { get; set; }
        public string CodigoProduto { get; set; }
        public string LoteInterno { get; set; }
        public decimal? Quantidade { get; set; }
        public string Item { get; set; }
        public bool? Atualizado { get; set; }
        public int ItemPedido { get; set; }
        public string CodigoDeposito { get; set; }
        public int Id { get; set; }
        public LoteProduto LoteProduto { get; set; }
    }
}
