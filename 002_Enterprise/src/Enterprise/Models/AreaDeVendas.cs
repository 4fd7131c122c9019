/*
 * Sales area with an integer identifier and a description.
 */
namespace Enterprise.Models
{
    public class AreaDeVendas
    {
        public int IndetificadorAreaDeVendas { get; set; }
        public string Descricao { get; set; }
    }
}
