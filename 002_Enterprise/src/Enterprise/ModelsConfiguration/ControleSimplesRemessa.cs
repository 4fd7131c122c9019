/*
 * Plain data class of order numbers, codes and a decimal Quantidade; Item is a string here, unlike
 * the int Item in TransacaoCartao, and Data is nullable.
 */
using System;

namespace Enterprise.Models
{
    public class ControleSimplesRemessa
    {
        public int NumeroOrdem { get; set; }
        public string Item { get; set; }
        public string CodigoProduto { get; set; }
        public DateTime? Data { get; set; }
        public int NumeroOrdemRemessa { get; set; }
        public string Observacao { get; set; }
        public decimal Quantidade { get; set; }
        public int ItemPedido { get; set; }
        public int MotivoOid { get; set; }
        public int NumeroOrdemVenda { get; set; }
        public int NumeroLista { get; set; }
    }
}
