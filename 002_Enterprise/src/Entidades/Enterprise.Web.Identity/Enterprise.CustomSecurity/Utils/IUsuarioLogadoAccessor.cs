/*
 * Exposes the current UsuarioLogado through a read-only property.
 */
using Microsoft.AspNetCore.Http;

namespace Enterprise.DB
{
    public interface IUsuarioLogadoAccessor
    {
        Enterprise.Web.UsuarioLogado UsuarioLogado { get; }
    }
}
