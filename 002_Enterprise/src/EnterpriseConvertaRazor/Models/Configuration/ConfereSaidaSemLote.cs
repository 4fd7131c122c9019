/*
 * Entity for a conference row of an outbound order item without a lot: branch, order, product and
 * item, checked and damaged quantities, load, status and volume item; properties only.
 */
namespace Enterprise.Models
{
    public class ConfereSaidaSemLote
    {
        public string CodigoFilial { get; set; }
        public int NumeroPedido { get; set; }
        public string CodigoProduto { get; set; }
        public int NumeroItem { get; set; }
        public decimal QuantidadeConferida { get; set; }
        public decimal QuantidadeDanificada { get; set; }
        public int Carga { get; set; }
        public string Situacao { get; set; }
        public int ItemVolume { get; set; }
    }
}
