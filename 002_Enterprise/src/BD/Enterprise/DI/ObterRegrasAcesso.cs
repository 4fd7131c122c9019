/*
 * Builds the access rule set for the web layer from the authenticated and unauthenticated roles
 * resolved from the service provider. Each entry pairs an HTTP method and a path regex with a
 * permit or deny action for a role. Rules are added in one fluent chain: broad catch-all entries
 * come first, followed by specific endpoints opened to unauthenticated callers.
 */
using Enterprise.Web.Seguranca;
using Acao = Enterprise.Web.Seguranca.Acao;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Enterprise.DI
{
	public class ObterRegrasAcesso
	{
		public static RegrasAcesso _(IServiceProvider provider)
		{
			var roles = provider.GetService<IRoles>();

			// The "[/]?.*" suffix makes the slash optional and accepts anything after it, so
			// "/api/etl" and "/api/etl/x" both fit the pattern; how overlapping entries are
			// resolved is decided by RegrasAcesso.
			var regrasAcesso = new RegrasAcesso()
				.Adicionar(MetodoHttp.TODOS, "/logs[/]?.*", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.TODOS, "/api/etl[/]?.*", Acao.PERMITIR, roles.NaoAutenticado)
			    .Adicionar(MetodoHttp.TODOS, ".*", Acao.PERMITIR, roles.Autenticado)
				.Adicionar(MetodoHttp.TODOS, ".*", Acao.NEGAR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.OPTIONS, ".*", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.POST, "/api/Usuarios/login", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.GET, "/api/Usuarios/obterDadosPorToken", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.GET, "/api/seguranca/validarTokenUsuario", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.GET, "/api/Comum/VersaoEnterprise", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.GET, "/api/MuDllRest/ValidarDisponibilidade", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.GET, "/api/produtos/pesquisaproduto", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.POST, "/api/CobrancaPixAPrazo/pix", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.POST, "/api/plugboleto/LiquidarBoletoIntegracaoTecnoSpeed", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.POST, "/api/tintometricos/ObterCadastrosSuvinil", Acao.PERMITIR, roles.NaoAutenticado)
				.Adicionar(MetodoHttp.POST, "/api/SessoesAplicativo/InformarSessoesMortas", Acao.PERMITIR, roles.NaoAutenticado)
				;
			return regrasAcesso;
		}
	}
}
