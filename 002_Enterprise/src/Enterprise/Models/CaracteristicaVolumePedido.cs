/*
 * Volume row of an order's separation: order number, separation page and sequence, load number,
 * quantity, net and gross weight, volume type and client cost-centre id; ImpEtiqueta is a decimal.
 */
namespace Enterprise.Models
{
    public class CaracteristicaVolumePedido
    {
        public int NumeroPedido { get; set; }
        public decimal PaginaOrdemSeparacao { get; set; }
        public string SequenciaOrdemSeparacao { get; set; }
        public int NumeroCarga { get; set; }
        public decimal QuantidadeVolume { get; set; }
        public decimal PesoLiquido { get; set; }
        public decimal PesoBruto { get; set; }
        public string TipoVolume { get; set; }
        public int idClienteCentroCusto { get; set; }
        public decimal ImpEtiqueta { get; set; }
    }
}
