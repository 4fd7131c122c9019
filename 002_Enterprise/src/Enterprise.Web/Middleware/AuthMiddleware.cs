using Enterprise.Web.Seguranca;
using Microsoft.AspNetCore.Authorization;

namespace Enterprise.Web.Middleware;

/// <summary>
/// Aplica as regras de acesso (<see cref="RegrasAcesso"/>, montadas em Enterprise.DI.ObterRegrasAcesso)
/// a cada requisição. Fica depois de UseRouting (Startup), então a rota já está resolvida:
/// - ações marcadas com [AllowAnonymous] passam sem token;
/// - as demais passam quando as regras permitem (rotas anônimas ou token válido no header "Authorization");
/// - sem permissão, a resposta é 401.
/// </summary>
public class AuthMiddleware
{
    private readonly RequestDelegate _next;

    public AuthMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, RegrasAcesso regrasAcesso)
    {
        var endpoint = context.GetEndpoint();
        if (endpoint?.Metadata.GetMetadata<IAllowAnonymous>() is not null)
        {
            await _next(context);
            return;
        }

        if (regrasAcesso is not null && regrasAcesso.Permitido(context))
        {
            await _next(context);
            return;
        }

        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        await context.Response.WriteAsync("Acesso não autorizado: token de usuário ausente ou inválido.");
    }
}
