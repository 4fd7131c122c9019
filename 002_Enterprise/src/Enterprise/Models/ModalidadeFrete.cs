/*
 * Freight mode row: Id, decimal Codigo, a separate decimal CodigoSefaz and a description.
 */
namespace Enterprise.Models
{
    public class ModalidadeFrete
    {
        public int Id { get; set; }
        public decimal Codigo { get; set; }
        public decimal CodigoSefaz { get; set; }
        public string Descricao { get; set; }
    }
}
