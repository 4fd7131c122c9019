/*
 * Decides whether a route code and an address bairro are acceptable for a user by chaining checks
 * in a PipelineValidacoes and turning the outcome into a ResultadoOperacao<bool>. The user lookup,
 * three parameter lookups and the route-location query are held as delegate fields built with
 * MemoizeOneArgument and are called again and again with the same arguments. The later steps read
 * the user's OidFilial and OidEmpresa from the user lookup, so they depend on that lookup having
 * produced a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.SistemaVendas;
using Enterprise.Validacoes;
using Pipeline = Enterprise.Validacoes.PipelineValidacoes<Enterprise.UseCases.Roteiro.ValidarRoteiroInput>;

namespace Enterprise.UseCases.Roteiro
{
	public class ValidarRoteiro
	{
		/// <summary>
		/// Each Adicionar pairs a check with a builder for its failure message, and Executar runs
		/// them in the order added. The first four steps only require that the user and the three
		/// parameters load. The last three check the bairro, whether a code is required and whether
		/// the code exists.
		/// </summary>
		private ResultadoValidacao<ValidarRoteiroInput> _ExecutarValidacoes(ValidarRoteiroInput dados, EnterpriseDBContext dbContext)
		{
			Func<bool> ValidarBairroJaCadastrado = () =>
			{
				// A missing parameter value counts as "N". Only exactly "S" turns the bairro check
				// on, so "s" or null leave any bairro accepted.
				var parametroUsarBairrosPreCadastrados = _BuscarParametroUsarBairrosPreCadastrados(dbContext).Resultado.Valor ?? "N";

				if (parametroUsarBairrosPreCadastrados != "S")
					return true;

				// Matches categories under the BAIRRO parent whose Nome equals the bairro in upper
				// case. For example, "centro" passes only if a category named "CENTRO" exists.
				return dbContext.Categorias.Where(c => c.CategoriaPaiOid == Oid.Categoria.BAIRRO && c.Nome == dados.Endereco.Bairro.ToUpper()).FirstOrDefault() != null;
			};
			// A route code is required only when the branch-level parameter is exactly "S". A null
			// value is read as "N", so the code stays optional.
			Func<bool> RoteiroEhObrigatorio = () =>
			{
				var usuario = _ObterDadosUsuario(
					(dados.UsuarioOid, dbContext)
				).Resultado;
				var parametro = _BuscarParametroRoteiroObrigatorio(
					(usuario.OidFilial, dbContext)
				);

				var valor = parametro.Resultado.Valor ?? "N";

				return valor == "S";
			};

			// The required-code step fails when the code is required and CodigoRoteiro is blank,
			// for example "   ". The existence step skips blank codes and otherwise needs at least
			// one LocalRoteiro row with that code.
			return new Pipeline(dados)
				.Adicionar(
					_ => ValidarResultadoOperacao.Executar(
						_ObterDadosUsuario(
							(dados.UsuarioOid, dbContext)
						)
					),
					_ => _ObterDadosUsuario((dados.UsuarioOid, dbContext)).Erro.Mensagem
				)
				.Adicionar(
					_ => ValidarResultadoOperacao.Executar(
						_BuscarParametroRoteiroObrigatorio(
							(_ObterDadosUsuario((dados.UsuarioOid, dbContext)).Resultado.OidFilial, dbContext)
						)
					),
					_ => _BuscarParametroRoteiroObrigatorio((_ObterDadosUsuario((dados.UsuarioOid, dbContext)).Resultado.OidFilial, dbContext)).Erro.Mensagem
				)
				.Adicionar(
					_ => ValidarResultadoOperacao.Executar(
						_BuscarParametroRoteiroAutomatico(
							(_ObterDadosUsuario((dados.UsuarioOid, dbContext)).Resultado.OidEmpresa, dbContext)
						)
					),
					_ => _BuscarParametroRoteiroAutomatico((_ObterDadosUsuario((dados.UsuarioOid, dbContext)).Resultado.OidEmpresa, dbContext)).Erro.Mensagem
				)
				.Adicionar(
					_ => ValidarResultadoOperacao.Executar(
						_BuscarParametroUsarBairrosPreCadastrados(dbContext)
					),
					_ => _BuscarParametroUsarBairrosPreCadastrados(dbContext).Erro.Mensagem
				)
				.Adicionar(
					_ => ValidarBairroJaCadastrado() ? true : false,
					_ => $"O 'Bairro' informado ({dados.Endereco.Bairro}) não foi encontrado no registro de bairros pré-cadastrados [parâmetro 'Utilizar no Orçamento bairros pré-cadastrados' ativado]."
				)
				.Adicionar(
					_ => RoteiroEhObrigatorio() ? !string.IsNullOrWhiteSpace(dados.CodigoRoteiro) : true,
					_ => "É obrigatório informar o código do roteiro [parâmetro 'Roteiro obrigatório no Orçamento' ativado]."
				)
				.Adicionar(
					_ => !string.IsNullOrWhiteSpace(dados.CodigoRoteiro) ? _ObterRoteiros((dados.CodigoRoteiro, dbContext)) != null && _ObterRoteiros((dados.CodigoRoteiro, dbContext)).Count > 0 : true,
					_ => $"Não foram encontrados roteiros para o 'CodigoRoteiro' informado ({dados.CodigoRoteiro})."
				)
				.Executar();
		}

		public ResultadoOperacao<bool> Validar(
			ValidarRoteiroInput dados,
			EnterpriseDBContext dbContext
		)
		{
			// A valid pipeline gives true with SUCESSO and no Erro. A failed one gives false with
			// ERRO and error E0001, whose text is built by replacing %mensagem with the pipeline's
			// message.
			try
			{
				// A null input becomes an empty record, so every check runs with null
				// CodigoRoteiro, UsuarioOid and Endereco.
				dados ??= new();

				// Validações.

				var resultadoValidacao = _ExecutarValidacoes(dados, dbContext);

				// Resultado.

				var resultado = new ResultadoOperacao<bool>
				{
					Resultado = resultadoValidacao.DadosValidos ? true : false,
					Status = resultadoValidacao.DadosValidos ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
					Erro = !resultadoValidacao.DadosValidos
						? new()
						{
							CodigoErro = "E0001",
							Mensagem = new UseCases.Erros.ObterMensagemErro().Executar(
								"E0001",
								new()
								{
									{ "%mensagem", resultadoValidacao.Mensagem }
								}
							)
						}
						: null
				};

				return resultado;
			}
			catch (Exception ex)
			{
				// Any exception thrown during validation, including one from the lookups, is
				// returned as a ResultadoOperacao<bool> instead of propagating.
				return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
			}
		}

		/// <summary>
		/// Reads the global pre-registered-bairros parameter under Oid.Categoria.GERAL. Its only
		/// key is the database context.
		/// </summary>
		private Func<
			EnterpriseDBContext,
			ResultadoOperacao<ObterParametroOutput>
		> _BuscarParametroUsarBairrosPreCadastrados = new MemoizeOneArgument<
			EnterpriseDBContext,
			ResultadoOperacao<ObterParametroOutput>
		>(
			(EnterpriseDBContext dbContext) =>
			{
				ObterParametroInput dados = new()
				{
					NomeInterno = Geral.UTILIZAR_BAIRROS_PRE_CADASTRADOS,
					OidItem = Oid.Categoria.GERAL
				};

				return new ObterParametros().Executar(
					dados,
					dbContext,
					ignorarFiltroStatus: false // apenas registro ativo (filtro de status padrão)
				);
			}
		).Memoize();

		/// <summary>
		/// Loads the route locations for a code together with their Cidade, CategoriaBairro and
		/// Roteiro. The key is the code and context pair, and the pipeline only uses the count.
		/// </summary>
		private Func<
			(string CodigoRoteiro, EnterpriseDBContext Conexao),
			List<LocalRoteiro>
		> _ObterRoteiros = new MemoizeOneArgument<
			(string CodigoRoteiro, EnterpriseDBContext Conexao),
			List<LocalRoteiro>
		>(
			input => input.Conexao.LocaisRoteiro.Select(x => x)
				.Include(x => x.Cidade).Include(x => x.CategoriaBairro).Include(x => x.Roteiro)
				.Where(x => x.CodigoRoteiro == input.CodigoRoteiro)
				.ToList()
		).Memoize();

		/// <summary>
		/// Fetches the user's data, which supplies the OidFilial and OidEmpresa used by the
		/// parameter lookups.
		/// </summary>
		private Func<
			(int? UsuarioOid, EnterpriseDBContext Conexao),
			ResultadoOperacao<ObterDadosUsuarioOutput>
		> _ObterDadosUsuario = new MemoizeOneArgument<
			(int? UsuarioOid, EnterpriseDBContext Conexao),
			ResultadoOperacao<ObterDadosUsuarioOutput>
		>(
			input => new ObterDadosUsuario().Executar(
				input.UsuarioOid,
				input.Conexao
			)
		).Memoize();

		/// <summary>
		/// Looks up the mandatory-route parameter for the item oid it is given; callers pass the
		/// user's OidFilial.
		/// </summary>
		private Func<
			(int OidItem, EnterpriseDBContext Conexao),
			ResultadoOperacao<ObterParametroOutput>
		> _BuscarParametroRoteiroObrigatorio = new MemoizeOneArgument<
			(int OidItem, EnterpriseDBContext Conexao),
			ResultadoOperacao<ObterParametroOutput>
		>(
			input =>
			{
				ObterParametroInput dados = new()
				{
					NomeInterno = "ROTEIRO_OBRIGATORIO_ORCAMENTO",
					OidItem = input.OidItem
				};

				return new ObterParametros().Executar(
					dados,
					input.Conexao,
					ignorarFiltroStatus: false // apenas registro ativo (filtro de status padrão)
				);
			}
		).Memoize();

		/// <summary>
		/// Looks up the automatic-route parameter for the item oid it is given; callers pass the
		/// user's OidEmpresa.
		/// </summary>
		private Func<
			(int OidItem, EnterpriseDBContext Conexao),
			ResultadoOperacao<ObterParametroOutput>
		> _BuscarParametroRoteiroAutomatico = new MemoizeOneArgument<
			(int OidItem, EnterpriseDBContext Conexao),
			ResultadoOperacao<ObterParametroOutput>
		>(
			input =>
			{
				ObterParametroInput dados = new()
				{
					NomeInterno = Utils.Parametros.SistemaVendas.Empresa.ROTEIRO_AUTOMATICO_ORCAMENTO,
					OidItem = input.OidItem
				};

				return new ObterParametros().Executar(
					dados,
					input.Conexao,
					ignorarFiltroStatus: false // apenas registro ativo (filtro de status padrão)
				);
			}
		).Memoize();
	}
}
