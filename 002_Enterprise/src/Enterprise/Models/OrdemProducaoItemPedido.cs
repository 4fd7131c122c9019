/*
 * Links IdOrdemProducao to a pedido item with a decimal Quantidade; virtual Pedido and ItemPedido
 * references sit beside the integer ids.
 */
namespace Enterprise.Models
{
    public class OrdemProducaoItemPedido
    {
        public int Id { get; set; }
        public int IdOrdemProducao { get; set; }
        public int NumeroPedido { get; set; }
        public int IdItemPedido { get; set; }
        public decimal Quantidade {get;set;}
        public virtual Pedido Pedido { get; set; }
        public virtual ItemPedido ItemPedido { get; set; }
    }
}
