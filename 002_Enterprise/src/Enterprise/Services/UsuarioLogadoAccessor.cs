/*
 * Holds a fixed logged-in user, given at construction, and exposes it through the accessor
 * interface.
 */
using Enterprise.Web;

namespace Enterprise.Services
{
    public class UsuarioLogadoAccessorFixo : IUsuarioLogadoAccessor
    {
        public UsuarioLogado UsuarioLogado { get; }

        public UsuarioLogadoAccessorFixo(UsuarioLogado usuarioLogado)
        {
            UsuarioLogado = usuarioLogado;
        }
    }

}
