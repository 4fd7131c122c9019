/*
 * Releases the exclusivity locks held on table "NFENTRACAD" for a list of incoming-invoice order
 * numbers, all inside one transaction. Executar opens the transaction, validates that every number
 * exists as an invoice and has a lock record, and then removes each lock through
 * RemoverControleExclusividade. A validation failure still commits but changes nothing, and the
 * caller gets an ERRO result with code E000A. Any exception rolls back the transaction and is
 * converted into a result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.ControleExclusividade.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Microsoft.EntityFrameworkCore;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases.ControleExclusividade;

namespace Enterprise.UseCases.NotasFiscaisEntrada;

public class RemoverControleExclusividadeNotaFiscalEntrada
{
	public ResultadoOperacao<bool> Executar(
	   RemoverControleExclusividadeNotaFiscalEntradaInput input,
	   int oidUsuario,
	   EnterpriseDBContext dbContext,
	   DB.TransactionContext.ITransactionContext transactionContext
   )
	{
		try
		{
			// The transaction starts before validation, so the existence checks and the removals
			// run inside the same transaction.
			transactionContext.BeginTransaction(dbContext);
			// Validation sends one or two queries for each order number, and each removal runs its
			// own work. With long lists this can take a while, hence the five-minute timeout.
			dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

			ResultadoValidacao<int> resultadoValidacao = _ExecutarValidacoes(input.listaNumerosOrdens, dbContext);
			ResultadoOperacao<bool> resultadoFuncao = resultadoValidacao.DadosValidos
				? _ContinuarAposValidacoes(input.listaNumerosOrdens, oidUsuario, dbContext, transactionContext)
				: new ResultadoOperacao<bool>()
				{
					Resultado = false,
					Status = StatusOperacao.ERRO,
					Erro = new ErroSistema()
					{
						CodigoErro = "E000A",
						Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
						{
							{ "%mensagem", resultadoValidacao.Mensagem! }
						})
					}
				};

			// Commit runs on both branches. After a validation failure it commits a transaction
			// that made no changes.
			transactionContext.Commit();
			return resultadoFuncao;
		}
		catch (Exception exception)
		{
			transactionContext.Rollback();
			return ObterResultadoOperacaoParaExcecao<bool>.Obter(exception);
		}
	}

	/// <summary>
	/// Each number is checked separately against NotasFiscaisEntradas and ControleExclusividades;
	/// the lock check compares Documento with the number as text. Example: for [10, 20] where only
	/// 10 exists, the message lists [20]. Because Except returns distinct values, a duplicated
	/// missing number is listed once. An empty list passes both checks.
	/// </summary>
	public ResultadoValidacao<int> _ExecutarValidacoes(List<int> listaNumerosOrdens, EnterpriseDBContext dbContext)
	{
		List<int> notaFiscaisEncontradas = listaNumerosOrdens
			.Where(numeroOrdem => dbContext.NotasFiscaisEntradas.Any(n => n.NumeroOrdem == numeroOrdem))
			.ToList();

		List<int> numerosExclusividadeCriados = listaNumerosOrdens
			.Where(numeroOrdem => dbContext.ControleExclusividades.Any(n => n.Documento == numeroOrdem.ToString() && n.NomeTabela == "NFENTRACAD"))
			.ToList();

		List<int> numerosNaoCriadosControleExclusividade = listaNumerosOrdens.Except(numerosExclusividadeCriados).ToList();
		List<int> notaFiscaisNaoEncontradas = listaNumerosOrdens.Except(notaFiscaisEncontradas).ToList();

		// The predicates ignore their argument and test only the two lists computed above.
		return new PipelineValidacoes<int>(0)
			.Adicionar(_ => notaFiscaisNaoEncontradas.Count <= 0, $"Nota(s) fiscal(is) [{string.Join(",", notaFiscaisNaoEncontradas)}] não encontrada(s).")
			.Adicionar(_ => numerosNaoCriadosControleExclusividade.Count <= 0, $"Nota(s) fiscal(is) [{string.Join(",", numerosNaoCriadosControleExclusividade)}] não foram criadas no controle de exclusividade.")
			.Executar();
	}

	public ResultadoOperacao<bool> _ContinuarAposValidacoes(
		List<int> listaNumerosOrdens,
		int oidUsuario,
		EnterpriseDBContext dbContext,
		DB.TransactionContext.ITransactionContext transactionContext
	)
	{
		// NomeTabela "NFENTRACAD" and a key of the number as text match the lookup used during
		// validation.
		foreach (int numeroOrdem in listaNumerosOrdens)
		{
			new RemoverControleExclusividade().Executar(new ControleExclusividadeInput()
			{
				NomeTabela = "NFENTRACAD",
				Chave = $"{numeroOrdem}",
				OidUsuario = oidUsuario
			}, dbContext, transactionContext);
		}

		// Reports success once the loop finishes without an exception. An empty list also reports
		// true.
		return new ResultadoOperacao<bool>()
		{
			Resultado = true,
			Erro = null,
			Status = StatusOperacao.SUCESSO,
		};
	}
}
