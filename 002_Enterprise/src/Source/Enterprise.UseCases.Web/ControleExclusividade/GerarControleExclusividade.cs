/*
 * Records an exclusive-use lock for a table and key by inserting a ControleExclusividade row
 * inside a transaction. Executar opens the transaction, delegates the insert, commits, and rolls
 * back on any exception, returning an error result instead of throwing.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.ControleExclusividade.Contratos;
using Enterprise.Utils;
using System;

namespace Enterprise.UseCases.ControleExclusividade
{
    public class GerarControleExclusividade
    {
        public ResultadoOperacao<bool> Executar(ControleExclusividadeInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction opens before the insert so that Commit and Rollback cover the
                // SaveChanges below.
                transactionContext.BeginTransaction(dbContext);

                var resultado = _GerarControleExclusividade(input, dbContext);

                transactionContext.Commit();

                return new()
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = resultado,
                    Erro = null
                };
            }
            catch (Exception e)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }

        public bool _GerarControleExclusividade(ControleExclusividadeInput input, EnterpriseDBContext dbContext)
        {
            var controleExclusividade = new Models.ControleExclusividade()
            {
                OidTabela = input.NomeTabela + input.Chave,
                NomeTabela = input.NomeTabela,
                Documento = input.Chave,
                OidUsuario = input.OidUsuario,
                NomeEstacao = Environment.GetEnvironmentVariable("COMPUTERNAME"),
                DataInicio = new ObterDataHoraBD().Executar(dbContext),
                OidSessaoAplicativo = 1
            };

            dbContext.Add(controleExclusividade);

            dbContext.SaveChanges();

            // Always true here, because failures surface as exceptions that Executar handles.
            return true;
        }
    }
}
