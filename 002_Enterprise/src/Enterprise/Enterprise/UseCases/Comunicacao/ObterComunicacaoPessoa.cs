/*
 * Reads a single communication by Oid, but only if it belongs to the given person, and converts it
 * with ComunicacaoPessoaHelper.ConverterEmOutput. It only reads and opens no transaction.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Comunicacao.Helpers;
using Enterprise.Utils;

namespace Enterprise.UseCases.Comunicacao
{
	/// <summary>
	/// Obtém uma comunicação de uma pessoa (GET /api/pessoas/{oidPessoa}/comunicacao/{oid}).
	/// </summary>
	public class ObterComunicacaoPessoa : IObterComunicacaoPessoa
	{
		public ResultadoOperacao<ComunicacaoOutput> Executar(int oidPessoa, int oidComunicacao, EnterpriseDBContext dbContext)
		{
			try
			{
				// There is no range check on the ids. A non-positive Oid, or a row owned by
				// another person, simply matches nothing and falls into the same not-found error.
				var comunicacao = dbContext.Comunicacoes.Where(c => c.Oid == oidComunicacao && c.ItemOid == oidPessoa).FirstOrDefault();

				if (comunicacao == null)
					return ResultadoOperacao<ComunicacaoOutput>.ErroValidacao($"Comunicação de Oid [{oidComunicacao}] para Pessoa Oid [{oidPessoa}] não encontrada.");

				return ResultadoOperacao<ComunicacaoOutput>.Sucesso(ComunicacaoPessoaHelper.ConverterEmOutput(comunicacao, oidPessoa, dbContext));
			}
			catch (Exception ex)
			{
				return ObterResultadoOperacaoParaExcecao<ComunicacaoOutput>.Obter(ex);
			}
		}
	}
}
