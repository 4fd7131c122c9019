/*
 * Saves the changes already tracked by the given context inside a transaction, then reloads the
 * financial act and returns its Oid and Nome in a new T. Any exception rolls back and becomes an
 * error result.
 */
using System;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Tesouraria.Contratos;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Tesouraria.Comum
{
	/// <summary>
	/// The new() constraint lets Executar build the result object itself.
	/// </summary>
	public abstract class GravarBaixa<T> where T: BaixaOutput, new()
	{
		protected EnterpriseDBContext _dbContext;
		protected ITransactionContext _transactionContext;

		public virtual ResultadoOperacao<T> Executar(AtoFinanceiro atoFinanceiroPreparadoParaGravar, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
		{
			_dbContext = dbContext;
			_transactionContext = transactionContext;

			try
			{
				_transactionContext.BeginTransaction(_dbContext);
				_dbContext.SaveChanges();
				// Reload overwrites the entity with stored values, so Oid and Nome reflect what
				// the database kept.
				_dbContext.Entry(atoFinanceiroPreparadoParaGravar).Reload();

				return new ResultadoOperacao<T>()
				{
					Erro = null,
					Status = StatusOperacao.SUCESSO,
					Resultado = new T()
						{
							AtoFinanceiroOid = atoFinanceiroPreparadoParaGravar.Oid,
							AtoFinanceiroNome = atoFinanceiroPreparadoParaGravar.Nome,
						}
				};
			}
			catch (Exception e)
			{
				_transactionContext.Rollback();

				return ObterResultadoOperacaoParaExcecao<T>.Obter(e, e.Message);
			}		
		}
	}
}
