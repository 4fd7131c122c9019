/*
 * Resolves the logged-in user for the current request from its Authorization header. The raw
 * header is URL-decoded when needed and looked up by token. The resulting user id then drives two
 * more queries: one for company and branch data, and one for the list of authorized branches. A
 * missing or unknown token does not throw here; it yields a UsuarioLogado with null fields and
 * Logado false.
 */
using Enterprise.DB;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Usuario;
using Enterprise.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net;

namespace Enterprise.DI
{
    public class ObterUsuarioLogado
    {
        public static UsuarioLogado _(IServiceProvider provider)
        {
            var httpContextAccessor = provider.GetService<IHttpContextAccessor>();
            var token = httpContextAccessor.HttpContext.Request.Headers["Authorization"].ToString();
            // Decoding only runs when a '%' is present, so "abc%2Bd" becomes "abc+d", while a
            // token with a plain '+' is left as is instead of turning into a space.
            token = token.Contains('%') ? WebUtility.UrlDecode(token) : token;
            return _ObterUsuarioLogado_ConsultandoPeloToken(provider, token);
        }

        public static UsuarioLogado _ObterUsuarioLogado_ConsultandoPeloToken(IServiceProvider provider, string token)
        {
            var context = provider.GetService<EnterpriseDBContext>();
            var obterDadosUsuarioPorToken = provider.GetService<IObterDadosUsuarioPorToken>();
            var obterDadosUsuario = provider.GetService<IObterDadosUsuario>();

            var usuario = obterDadosUsuarioPorToken.Executar(token, context, obterDadosUsuario)?.Resultado;

            var dadosUsuario = new ObterDadosUsuario().Executar(usuario?.OidUsuario, context)?.Resultado;
            var filiais = usuario?.OidUsuario is { } oidUsuario
                ? new ListarFiliaisAutorizadasPorUsuario().Executar(oidUsuario, context).Resultado
                : null;

            var usuarioLogado = new UsuarioLogado()
            {
                OidUsuario = usuario?.OidUsuario,
                Nome = usuario?.Nome,
                Token = token,
                Logado = usuario is not null && usuario.OidUsuario.HasValue,
                OidEmpresa = dadosUsuario?.OidEmpresa,
                OidFilial = dadosUsuario?.OidFilial,
                FiliaisAutorizadas = filiais?.Filiais
            };
            
            return usuarioLogado;
        }
    }
}
