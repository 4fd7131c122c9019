/*
 * Plain data class linking a CodigoProduto string to an IDTipoDeFrete integer.
 */
namespace Enterprise.Models
{
    public class TipoFreteProduto
    {
        public int ID { get; set; }
        public string CodigoProduto { get; set; }
        public int IDTipoDeFrete { get; set; }
    }
}
