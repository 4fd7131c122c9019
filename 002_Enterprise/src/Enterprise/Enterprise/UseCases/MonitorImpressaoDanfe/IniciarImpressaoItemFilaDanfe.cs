/*
 * Reserves the DANFE print-queue entry for one note number. Executar first checks that NumOrd is
 * positive and that FilaImpressaoDanfe holds a row whose NumeroOrdem matches it. It then runs
 * _ContinuarAposValidacoes between BeginTransaction and Commit on the supplied
 * ITransactionContext. Any exception triggers Rollback and becomes a failed ResultadoOperacao.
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
    public partial class IniciarImpressaoItemFilaDanfe
    {
        public record Input
        {
            public int NumOrd { get; set; }
        }

        public record Output
        {
            public bool Reservado { get; set; }
        }

        public ResultadoOperacao<Output> Executar(
            Input input,
            EnterpriseDBContext dbContext,
            ITransactionContext transacao)
        {
            try
            {
                var validacao = _ExecutarValidacoes(input, dbContext);
                if (!validacao.DadosValidos)
                {
                    return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<Output, Input>(validacao);
                }

                // The transaction opens only after validation succeeds, so a rejected input
                // returns without ever starting one.
                transacao.BeginTransaction(dbContext);
                var output = _ContinuarAposValidacoes(input, dbContext);
                transacao.Commit();
                return ResultadoOperacao<Output>.Sucesso(output);
            }
            catch (System.Exception exc)
            {
                transacao.Rollback();
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(exc);
            }
        }

        public ResultadoValidacao<Input> _ExecutarValidacoes(
            Input input,
            EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<Input>(input)
                .Adicionar(
                    p => p is not null,
                    ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados,
                    null)
                .Adicionar(
                    p => p.NumOrd > 0,
                    ErrosMonitorImpressaoDanfe.NumOrdInvalido,
                    null)
                .Adicionar(
                    p => dbContext.FilaImpressaoDanfe.AsNoTracking().Any(f => f.NumeroOrdem == p.NumOrd),
                    p => ErrosMonitorImpressaoDanfe.Mensagem("E001F", ("%numero", $"{p.NumOrd}")),
                    "E001F")
                .Executar();
        }
    }
}
