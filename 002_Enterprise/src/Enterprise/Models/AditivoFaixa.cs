
/*
 * Entity on BaseTabelaMasterEn carrying four required keys: OidFilial, OidItem, OidTipo and
 * OidPessoa.
 */
namespace Enterprise.Models
{
    public class AditivoFaixa : BaseTabelaMasterEn
    {
        public int OidFilial { get; set; }
        public int OidItem { get; set; }
        public int OidTipo { get; set; }
        public int OidPessoa { get; set; }
    }
}
