/*
 * Entity on BaseTabelaMasterEn with required ItemOid, UsuarioOid and TipoOid, plus optional Data,
 * Observacao, SituacaoCodigo and ProximoContato.
 */
namespace Enterprise.Models
{
    public class Acompanhamento : BaseTabelaMasterEn
    {
        public int ItemOid { get; set; }
        public int UsuarioOid { get; set; }
        public int TipoOid { get; set; }
        public DateTime? Data { get; set; }
        public string Observacao { get; set; }
        public int? SituacaoCodigo { get; set; }
        public DateTime? ProximoContato { get; set; }
    }
}
