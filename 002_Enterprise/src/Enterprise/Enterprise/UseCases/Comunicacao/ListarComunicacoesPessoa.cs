/*
 * Returns a person's communications, optionally filtered by category ids and sorted by category
 * and then Oid, each converted by ComunicacaoPessoaHelper.ConverterEmOutput. A non-positive or
 * unknown person yields a validation error, and exceptions become an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Comunicacao.Helpers;
using Enterprise.Utils;

namespace Enterprise.UseCases.Comunicacao
{
	/// <summary>
	/// Lista as comunicações de uma pessoa, opcionalmente só as das categorias informadas
	/// (GET /api/pessoas/{oidPessoa}/comunicacao/listar?oidsTipoComunicacao=...).
	/// </summary>
	public class ListarComunicacoesPessoa : IListarComunicacoesPessoa
	{
		public ResultadoOperacao<List<ComunicacaoOutput>> Executar(int oidPessoa, int[] oidsTipoComunicacao, EnterpriseDBContext dbContext)
		{
			try
			{
				if (oidPessoa <= 0 || !dbContext.Pessoas.Any(p => p.Oid == oidPessoa))
					return ResultadoOperacao<List<ComunicacaoOutput>>.ErroValidacao($"Pessoa de Oid [{oidPessoa}] não encontrada.");

				// A null filter becomes an empty array, and an empty array disables the category
				// condition, so every communication of the person is returned.
				var categorias = oidsTipoComunicacao ?? Array.Empty<int>();

				var comunicacoes = dbContext.Comunicacoes
					.Where(c => c.ItemOid == oidPessoa && (categorias.Length == 0 || categorias.Contains(c.CategoriaOid)))
					.OrderBy(c => c.CategoriaOid)
					.ThenBy(c => c.Oid)
					.ToList();

				// A person who exists but has no matching communications still gets a success
				// result with an empty list.
				return ResultadoOperacao<List<ComunicacaoOutput>>.Sucesso(
					comunicacoes.Select(c => ComunicacaoPessoaHelper.ConverterEmOutput(c, oidPessoa, dbContext)).ToList());
			}
			catch (Exception ex)
			{
				return ObterResultadoOperacaoParaExcecao<List<ComunicacaoOutput>>.Obter(ex);
			}
		}
	}
}
