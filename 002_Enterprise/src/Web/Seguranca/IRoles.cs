/*
 * Checks whether an HttpContext is authenticated or not.
 */
using Microsoft.AspNetCore.Http;
namespace Enterprise.Web.Seguranca;

public interface IRoles
{
    bool Autenticado(HttpContext context);
    bool NaoAutenticado(HttpContext context);
}
