/*
 * Inserts one catalog log row inside its own transaction and reports the outcome as a
 * ResultadoOperacao. The input fields are copied into a new entity stamped with the local time,
 * then saved and committed, and the saved entity is returned in the output. Any exception is
 * rolled back and turned into a failure result instead of propagating.
 */
using System;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.LogCatalogoPadrao;

/// <summary>
/// Grava um registro em LOG_CATALOGO_PADRAO (log das integrações do catálogo padrão com as plataformas).
/// </summary>
public class CadastrarLogCatalogoPadrao
{
    public ResultadoOperacao<CadastrarLogCatalogoPadraoOutput> Executar(CadastrarLogCatalogoPadraoInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            var log = new Enterprise.Models.LogCatalogoPadrao
            {
                CodigoProduto = input.CodigoProduto,
                OidPlataforma = input.OidPlataforma,
                Variacao = input.Variacao,
                Comando = input.Comando,
                Tipo = input.Tipo,
                Mensagem = input.Mensagem,
                CodigoCatalogo = input.CodigoCatalogo,
                OidStatusCatalogo = input.OidStatusCatalogo,
                CriadoEm = DateTime.Now
            };

            dbContext.LogsCatalogoPadrao.Add(log);
            // SaveChanges runs before Commit, so a failed insert throws while the transaction is
            // still open and reaches the rollback.
            dbContext.SaveChanges();

            transactionContext.Commit();

            return ResultadoOperacao<CadastrarLogCatalogoPadraoOutput>.Sucesso(new CadastrarLogCatalogoPadraoOutput { Log = log });
        }
        catch (Exception excecao)
        {
            // Rollback also runs when BeginTransaction itself throws, since that call sits inside
            // the same try.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<CadastrarLogCatalogoPadraoOutput>.Obter(excecao);
        }
    }
}
