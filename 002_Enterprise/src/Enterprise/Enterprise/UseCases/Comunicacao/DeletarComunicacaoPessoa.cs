/*
 * Deletes one communication belonging to a person inside a transaction. It checks the ids and that
 * the communication is linked to that person, then removes the row, saves, writes an audit log
 * entry and commits. If validation fails, the result is an E000A error whose text is built from
 * the pipeline's message. Any exception rolls the transaction back and is turned into a result by
 * ObterResultadoOperacaoParaExcecao. The transaction is begun first, so the existence checks, the
 * delete and the log write all run under it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Comunicacao
{
	/// <summary>
	/// Exclui uma comunicação de uma pessoa (DELETE /api/pessoas/{oidPessoa}/comunicacao/{oid}).
	/// </summary>
	public class DeletarComunicacaoPessoa : IDeletarComunicacaoPessoa
	{
		public ResultadoOperacao<DeletarComunicacaoPessoaOutput> Executar(int oidPessoa, int oidComunicacao, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
		{
			try
			{
				transactionContext.BeginTransaction(dbContext);

				var validacao = new PipelineValidacoes<(int oidPessoa, int oidComunicacao, int oidUsuario)>((oidPessoa, oidComunicacao, oidUsuario))
					.Adicionar(_ => oidUsuario > 0, "Oid do usuário é obrigatório.")
					.Adicionar(_ => oidComunicacao > 0, "Oid da comunicação é obrigatório.")
					.Adicionar(_ => oidPessoa > 0 && dbContext.Pessoas.Any(p => p.Oid == oidPessoa), $"Pessoa de Oid [{oidPessoa}] não encontrada.")
					.Adicionar(_ => dbContext.Comunicacoes.Any(c => c.Oid == oidComunicacao && c.ItemOid == oidPessoa), $"Comunicação de Oid [{oidComunicacao}] para Pessoa Oid [{oidPessoa}] não encontrada.")
					.Executar();

				ResultadoOperacao<DeletarComunicacaoPessoaOutput> retorno;

				if (validacao.DadosValidos)
				{
					// The validation above has confirmed that a matching row exists for this
					// person, so First is used.
					var comunicacao = dbContext.Comunicacoes.Where(c => c.Oid == oidComunicacao && c.ItemOid == oidPessoa).First();
					dbContext.Remove(comunicacao);
					// SaveChanges runs before the log, so the deletion is flushed before the audit
					// entry is written through the same context and transaction.
					dbContext.SaveChanges();

					new GravarLogOperacao().Executar(new GravarLogOperacaoInput
					{
						Tipo = Operacao.EXCLUSAO,
						Historico = $"Exclusão Comunicação [{oidComunicacao}] - Pessoa [{oidPessoa}]",
						Filial = string.Empty,
						Opcao = "Enterprise API - Pessoa Comunicação - Exclusão",
						Arquivo = "ComunicacaoDel",
						UsuarioOid = oidUsuario
					}, dbContext, transactionContext);

					retorno = ResultadoOperacao<DeletarComunicacaoPessoaOutput>.Sucesso(new DeletarComunicacaoPessoaOutput
					{
						Sucesso = true,
						Mensagem = $"Comunicação [{oidComunicacao}] excluída."
					});
				}
				else
				{
					retorno = new ResultadoOperacao<DeletarComunicacaoPessoaOutput>
					{
						Resultado = null,
						Status = StatusOperacao.ERRO,
						Erro = new ErroSistema
						{
							CodigoErro = "E000A",
							Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
						}
					};
				}

				// Commit is reached on both branches. On the validation-failure branch this method
				// has written nothing, so it only ends the transaction.
				transactionContext.Commit();

				return retorno;
			}
			catch (Exception ex)
			{
				// Any exception rolls back, including one thrown by the log write after
				// SaveChanges, so the deletion is undone with it.
				transactionContext.Rollback();
				return ObterResultadoOperacaoParaExcecao<DeletarComunicacaoPessoaOutput>.Obter(ex);
			}
		}
	}
}
