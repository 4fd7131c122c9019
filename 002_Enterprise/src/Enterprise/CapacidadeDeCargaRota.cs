/*
 * Pairs a route code with an integer load capacity, no behaviour.
 */
namespace Enterprise.Models
{
    public class CapacidadeDeCargaRota
    {
        public int CapacidadeDeCarga { get; set; }
        public string CodigoRota { get; set; }        
    }
}
