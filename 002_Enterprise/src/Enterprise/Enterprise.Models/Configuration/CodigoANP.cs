/*
 * Pairs a decimal Codigo with its Descricao; no behaviour.
 */
namespace Enterprise.Models
{
    public class CodigoANP
    {
        public decimal Codigo { get; set; }
        public string Descricao { get; set; }
    }
}
