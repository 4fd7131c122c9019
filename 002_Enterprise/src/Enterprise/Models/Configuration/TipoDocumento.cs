/*
 * Specialises Item with two Oid fields and a CampoObrigatorio string; DefinirClasseOid pins
 * ClasseOid to a fixed category constant.
 */
namespace Enterprise.Models
{
    public class TipoDocumento : Item
    {
        public int OidFonteValor { get; set; }
        public int OidTratamento { get; set; }
        public string CampoObrigatorio { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = Enterprise.Oids.Oid.Categoria.TIPO_DOCUMENTO;
        }
    }
}
