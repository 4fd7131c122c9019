/*
 * Entity whose ItemOid is the foreign key for the one-to-one ItemExterno mapped in
 * ItemExternoConfiguration.
 */
namespace Enterprise.Models
{
    public class Anexo : BaseTabelaMasterEn
    {
        public int EntidadeOid { get; set; }
        public int ItemOid { get; set; }
        public DateTime Data { get; set; }

        public ItemExterno ItemExterno { get; set; }
    }
}
