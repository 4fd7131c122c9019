/*
 * Single-method contract that receives the logged user, the EnterpriseDBContext and a new-record
 * flag before a save.
 */
using Enterprise.Web;

namespace Enterprise.DB
{
    public interface IEntidadeTratavel
    {
        void TratarCamposAntesDeSalvar(UsuarioLogado usuarioLogado, EnterpriseDBContext dbContext, bool novo);
    }
}
