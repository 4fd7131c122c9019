/*
 * Charge with a value and incidence text, tied to a document type both by OidTipoDocumento and by
 * navigation.
 */
namespace Enterprise.Models
{
    public class Encargo
    {
        public int Oid { get; set; }
        public int OidTipoDocumento { get; set; }
        public int OidItem { get; set; }
        public string Incidencia { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
        public decimal Valor { get; set; }
    }
}
