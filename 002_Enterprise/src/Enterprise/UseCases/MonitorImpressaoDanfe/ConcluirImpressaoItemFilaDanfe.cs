/*
 * Removes a DANFE print queue entry by order number: Executar validates the input, opens a
 * transaction on the given context, runs a bulk delete and commits, rolling back and turning any
 * exception into a failed result. A validation failure returns before any transaction is begun.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    public class ConcluirImpressaoItemFilaDanfe
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transacao)
        {
            try
            {
                var pipeline = _ExecutarValidacoes(input);
                if (!pipeline.DadosValidos)
                {
                    return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<Output, Input>(pipeline);
                }

                transacao.BeginTransaction(dbContext);

                var output = _ContinuarAposValidacoes(input, dbContext);

                transacao.Commit();

                return ResultadoOperacao<Output>.Sucesso(output);
            }
            catch (Exception e)
            {
                transacao.Rollback();

                return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
            }
        }

        public ResultadoValidacao<Input> _ExecutarValidacoes(Input input)
        {
            return new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)
                .Adicionar(p => p.NumOrd > 0, ErrosMonitorImpressaoDanfe.NumOrdInvalido)
                .Executar();
        }

        public record Input
        {
            public int NumOrd { get; set; }
        }

        public record Output
        {
            public bool Removido { get; set; }
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // ExecuteDelete issues a single DELETE in the database for every row with this
            // NumeroOrdem, without loading entities, and returns the number of rows affected.
            var removidos = dbContext.FilaImpressaoDanfe
                .Where(f => f.NumeroOrdem == input.NumOrd)
                .ExecuteDelete();

            // Finding no matching row is not an error: 0 deleted gives Removido false with a
            // success result, while 2 rows sharing the order give Removido true.
            return new Output { Removido = removidos > 0 };
        }
    }
}
