/*
 * Data holder with no logic. Desativado and Excluido are separate flags, both false unless set.
 */
namespace Enterprise.Models
{
    public class TipoDocumentoAuxiliar
    {
        public int Oid { get; set; }
        public int CategoriaOid { get; set; }
        public int TipoOid { get; set; }
        public string Nome { get; set; }
        public string CampoObrigatorio { get; set; }
        public bool Desativado { get; set; }
        public bool Excluido { get; set; }
    }
}
