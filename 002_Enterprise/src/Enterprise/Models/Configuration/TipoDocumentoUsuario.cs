/*
 * Pairs an OidTipoDocumento with an OidUsuario and holds no other data.
 */
namespace Enterprise.Models
{
    public class TipoDocumentoUsuario
    {
        public int OidTipoDocumento { get; set; }
        public int OidUsuario { get; set; }
    }
}
