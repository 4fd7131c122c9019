/*
 * Blocks requests whose path contains any comma-separated entry of the PATHS_DESATIVADOS
 * environment variable, comparing case-insensitively; a match gets status 401 and the text
 * "controller desativado" without reaching the rest of the pipeline.
 */
using Enterprise.Utils;

namespace Enterprise.Web.Middleware;

public static class DesativarControllersMiddleware
{
    public static IApplicationBuilder UseDesativarControllersMiddleware(this IApplicationBuilder builder)
    {
        return builder.Use(async (context, next) =>
        {
            Func<string, List<string>, bool> verificarSePathDesativada = (path, pathsDesativados_) => pathsDesativados_.Any(pathDesativado => path.ToLower().Contains(pathDesativado.ToLower()));
            string path_ = context.Request.Path.ToString().ToLower();
            // The variable is read anew on each request, and matching is by substring, so
            // "areavendas" blocks /api/AreaVendas/ListarAreasDeVendas. When the variable is unset
            // the list is empty and nothing is blocked.
            List<string>? pathsDesativados = Environment.GetEnvironmentVariable("PATHS_DESATIVADOS")?.Pipe(paths => paths.Split(","))?.ToList();

            if (pathsDesativados == null) pathsDesativados = new List<string>();
            if (verificarSePathDesativada(path_, pathsDesativados))
            {
                context.Response.StatusCode = 401;
                await context.Response.WriteAsync("controller desativado");
            }
            else
            {
                await next();
            }
        });
    }
}
