/*
 * Entity for a lot in a promotion: offered, reserved and sold quantities per product and internal
 * lot, with no behavior.
 */
namespace Enterprise.Models
{
    public class LotePromocao
    {
        public int Id { get; set; }
        public int OidPromocao { get; set; }
        public string CodigoProduto { get; set; }
        public string LoteInterno { get; set; }
        public decimal QuantidadeOfertada { get; set; }
        public decimal QuantidadeReservada { get; set; }
        public decimal QuantidadeVendida { get; set; }
    }
}
