/*
 * Links a document Oid and an insumo Oid under its own Oid.
 */
namespace Enterprise.Models
{
    public class ComplementoFiscalPisCofins
    {
        public int Oid { get; set; }
        public int OidDocumento { get; set; }
        public int OidInsumo { get; set; }
    }
}
