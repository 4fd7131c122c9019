/*
 * Volume details identified by NumeroOrdem and Item: brand, number, species, and nullable quantity
 * and gross and net weights.
 */
namespace Enterprise.Models
{
    public class CaracteristicaVolumeFaturamento
    {
        public int NumeroOrdem { get; set; }
        public string Marca { get; set; }
        public string Numero { get; set; }
        public decimal? Quantidade { get; set; }
        public string Especie { get; set; }
        public decimal? PesoBruto { get; set; }
        public decimal? PesoLiquido { get; set; }
        public int Item { get; set; }
    }
}
