/*
 * Deletes one sales channel inside a transaction opened on the given context. Validation checks
 * that the channel exists, that no ComplementoPedidoVenda points to it, and that its id is not 1.
 * Only when all three pass is the entity removed and saved. A failed check becomes an ERRO result
 * with code E000A that wraps the pipeline message. Any exception rolls back and is converted by
 * ObterResultadoOperacaoParaExcecao. Both lookups are Memoize-wrapped instance delegates, called
 * with the same (id, dbContext) tuple from both validation and deletion.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CanalVenda;

public class ExcluirCanalVenda
{
	public ResultadoOperacao<bool> Executar(int idCanalVenda, EnterpriseDBContext dbContext,
		ITransactionContext transactionContext)
	{
		try
		{
            // Opened before the validation reads, so the checks and the delete run under the same
            // transaction.
            transactionContext.BeginTransaction(dbContext);

            var resultadoValidacao = _ExecutarValidacoes(idCanalVenda, dbContext);
			var resultadoOperacao = resultadoValidacao.DadosValidos
				? _ContinuarAposValidacoes(idCanalVenda, dbContext)
				: new()
                {
					Resultado = default,
					Status = StatusOperacao.ERRO,
					Erro = new()
					{
						CodigoErro = "E000A",
						Mensagem = new ObterMensagemErro().Executar("E000A"
							, new() 
							{ { "%mensagem", resultadoValidacao.Mensagem } })
					}
				};

            // Reached on both outcomes; when validation failed, nothing was written before this
            // commit.
            transactionContext.Commit();
            return resultadoOperacao;
		}
		catch (Exception ex)
		{
            // Any exception from validation, Remove or SaveChanges lands here, and the rollback
            // discards the pending delete.
            transactionContext.Rollback();
			return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
		}
    }

	private ResultadoValidacao<int> _ExecutarValidacoes(int idCanalVenda, EnterpriseDBContext dbContext)
	{
		// The second rule's message reads NumeroPedido from the linked record, and that record
		// exists only when the rule has failed.
		return new PipelineValidacoes<int>(idCanalVenda)
			.Adicionar(_ =>
				_ObterCanalVendaPorId.Invoke((idCanalVenda, dbContext)) != null ,
				_ => $"CanalVenda de ID ({idCanalVenda}) não encontrada.")
			.Adicionar(_ =>
				_ObterPedidoVendaComCanalVendaVinculada.Invoke((idCanalVenda, dbContext)) == null,
				_ => $"O CanalVenda de ID ({idCanalVenda}) está vinculada ao pedido ({ _ObterPedidoVendaComCanalVendaVinculada.Invoke((idCanalVenda, dbContext)).NumeroPedido}).")
			.Adicionar(_ =>
				idCanalVenda != 1,
				_ => $"CanalVenda de ID ({idCanalVenda}) não pode ser excluído.")
			.Executar();
	}

	private ResultadoOperacao<bool> _ContinuarAposValidacoes(int idCanalVenda, EnterpriseDBContext dbContext)
    {
        // Uses the same delegate and tuple as the existence check, which has already confirmed the
        // channel is present.
        var canalVenda = _ObterCanalVendaPorId(( idCanalVenda, dbContext ));

        dbContext.Remove(canalVenda);
        dbContext.SaveChanges();

        return new()
		{
			Status = StatusOperacao.SUCESSO,
			Resultado = true,
			Erro = null
		};
    }
    private Func<(int, EnterpriseDBContext), Models.CanalVenda> _ObterCanalVendaPorId = new Func<(int, EnterpriseDBContext), Models.CanalVenda>((input) =>
    {
        return input.Item2.CanaisVenda
            .Where(o => o.Id == input.Item1)
            .SingleOrDefault();
    })
   .Memoize();

    private Func<(int, EnterpriseDBContext), ComplementoPedidoVenda> _ObterPedidoVendaComCanalVendaVinculada = new Func<(int, EnterpriseDBContext), ComplementoPedidoVenda>((input) =>
    {
        return input.Item2.ComplementosPedidosVendas
            .Where(o => o.IdCanalVenda == input.Item1)
            .FirstOrDefault(); ;
    })
    .Memoize();
}
