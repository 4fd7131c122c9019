/*
 * Links a transport document number and list to the order and item it covers. The class holds data
 * only.
 */
namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  itemConhecimentoTransporte   
     */
    public class ItemConhecimentoTransporte
    {
        public int NumeroConhecimento { get; set; }
        public int NumeroLista { get; set; }
        public int NumeroPedido { get; set; }
        public int ItemOid { get; set; }
    }
}
