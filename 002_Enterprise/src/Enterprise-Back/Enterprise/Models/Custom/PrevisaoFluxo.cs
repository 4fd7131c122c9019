/*
 * Cash-flow forecast item for a branch and three title keys, with a date and an amount. Its
 * default step runs the base defaults, lifts any key of 6 or less to 7 and clears a MinValue date.
 * Its ClasseOid is 219.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Enterprise.DB;
using Enterprise.Web;

namespace Enterprise.Models
{
    public class PrevisaoFluxo : Item
    {
        public int OidFilial { get; set; }

        public int OidTitulo1 { get; set; }

        public int OidTitulo2 { get; set; }

        public int OidTitulo3 { get; set; }

        public DateTime? Data { get; set; }

        public decimal Valor { get; set; }

        protected override void DefinirClasseOid()
        {
            ClasseOid = 219;
        }

        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);

            // For example, an unset OidFilial of 0 becomes 7, while 15 is kept. The three title
            // keys follow the same rule.
            OidFilial = OidFilial <= 6 ? 7 : OidFilial;

            OidTitulo1 = OidTitulo1 <= 6 ? 7 : OidTitulo1;
            OidTitulo2 = OidTitulo2 <= 6 ? 7 : OidTitulo2;
            OidTitulo3 = OidTitulo3 <= 6 ? 7 : OidTitulo3;

            // Data is nullable, so only the exact MinValue value is cleared and an existing null
            // stays null.
            if (Data == DateTime.MinValue)
            {
                Data = null;
            }
        }
    }
}
