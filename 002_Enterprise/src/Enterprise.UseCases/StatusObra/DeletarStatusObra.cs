/*
 * Deletes a work status by Id inside a transaction, in the same begin, validate, act-or-error,
 * commit shape as the create/update use case. Validation requires the record to exist and to have
 * no rows in RelacionamentosObrasStatus, so a status linked to any work is refused with error
 * E000A. Resultado is true after a deletion and false when validation fails, and an exception
 * rolls back and becomes an error result.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;

namespace Enterprise.UseCases.StatusObra;

public class DeletarStatusObra
{
    public ResultadoOperacao<bool> Executar(int idStatusObra, DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            var resultadoValidacao = _ExecutarValidacoes(idStatusObra, dbContext);

            ResultadoOperacao<bool> resultadoOperacao;

            if (resultadoValidacao.DadosValidos)
            {
                resultadoOperacao = _ExcluirNoBanco(idStatusObra, dbContext);
            }
            else
            {
                resultadoOperacao = new ResultadoOperacao<bool>
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                    }
                };
            }
            // The commit runs on both branches, and the invalid branch has made no changes.
            transactionContext.Commit();

            return resultadoOperacao;
        }
        catch (Exception e)
        {
            transactionContext.Rollback();
            // Exceptions from validation queries, Remove or SaveChanges all end up here after the
            // rollback.
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
        }
    }

    /// <summary>
    /// The existence rule comes before the link rule, so a missing Id is reported as not found.
    /// </summary>
    public Validacoes.ResultadoValidacao<int> _ExecutarValidacoes(int idStatusObra, DB.EnterpriseDBContext dbContext)
    {
        return new Validacoes.PipelineValidacoes<int>(idStatusObra)
            .Adicionar(_ => { return (dbContext.StatusObras.Where(x => x.Id == Convert.ToInt32(idStatusObra)).SingleOrDefault()) != null; },
                $"Não foi encontrado Status Obra de Id [{idStatusObra}].")
            .Adicionar(_ => { return (dbContext.RelacionamentosObrasStatus.Where(x => x.StatusId == Convert.ToInt32(idStatusObra)).Count()) == 0; },
                $"Não é possível deletar Status Obra de Id [{idStatusObra}], pois ele já está vinculado a uma obra.")
            .Executar();
    }

    public ResultadoOperacao<bool> _ExcluirNoBanco(int idStatusObra, DB.EnterpriseDBContext dbContext)
    {
        // The record was just checked by the existence rule, which is why the null-forgiving
        // operator is used when removing it.
        var statusObra = dbContext.StatusObras.Where(x => x.Id == idStatusObra).SingleOrDefault();

        dbContext.Remove(statusObra!);
        // SaveChanges is called here directly, inside the transaction that Executar commits
        // afterwards.
        dbContext.SaveChanges();

        return new ResultadoOperacao<bool>
        {
            Resultado = true,
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
}
