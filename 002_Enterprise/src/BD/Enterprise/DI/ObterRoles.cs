/*
 * Builds the Roles service from the user-data lookup, token-based lookup, token validator and
 * database context taken from the same provider.
 */
using Enterprise.DB;
using Enterprise.UseCases.Usuario;
using Enterprise.Web.Seguranca;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Enterprise.DI
{
	public class ObterRoles
	{
		public static IRoles _(IServiceProvider provider)
		{
			var obterDadosUsuario = provider.GetService<IObterDadosUsuario>();
			return new Roles(provider.GetService<IObterDadosUsuarioPorToken>(), obterDadosUsuario, provider.GetService<IValidarToken>(), provider.GetService<EnterpriseDBContext>());
		}
	}
}
