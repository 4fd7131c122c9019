/*
 * Base class that adds nothing to the Oid-generating base; its DefinirValoresPadrao override only
 * calls the base version.
 */
using System.ComponentModel.DataAnnotations;

using Enterprise.DB;
using Enterprise.Web;

namespace Enterprise.Models
{
    public class BaseTabelaMasterEn : BaseTabelaComOidGeradoPeloControlaOid
    {      
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);
        }
    }
}
