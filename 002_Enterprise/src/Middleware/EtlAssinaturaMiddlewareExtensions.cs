/*
 * Adds EtlAssinaturaMiddleware to the pipeline through the UseEtlAssinaturaMiddleware extension on
 * IApplicationBuilder.
 */
namespace Enterprise.Web.Middleware;

public static class EtlAssinaturaMiddlewareExtensions
{
    public static IApplicationBuilder UseEtlAssinaturaMiddleware(this IApplicationBuilder app)
    {
        return app.UseMiddleware<EtlAssinaturaMiddleware>();
    }
}
