/*
 * Ends a DANFE print monitor session and frees the filial keys it held. Executar validates the
 * session id, opens a transaction and delegates to _ContinuarAposValidacoes, committing on return
 * and rolling back on any exception. The session is looked up by Oid and must belong to a monitor
 * executable. Only a session that is still open is ended and has its filiais released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    public class EncerrarSessaoMonitorImpressaoDanfe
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
                .Adicionar(p => p.SessaoOid > 0, "SessaoOid inválida.")
                .Executar();
        }

        public record Input
        {
            public int SessaoOid { get; set; }
            public List<string> Filiais { get; set; }
        }

        public record Output
        {
            public bool Encerrada { get; set; }
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // Matching both the Oid and an Executavel containing MONITORIMPDANFE means a session
            // of another executable with the same Oid is never closed here.
            var sessao = dbContext.SessoesAplicativo
                .Where(s => s.Oid == input.SessaoOid)
                .Where(s => EF.Functions.Like(s.Executavel, "%MONITORIMPDANFE%"))
                .FirstOrDefault();

            // A missing or already ended session returns Encerrada false and skips the filial
            // release, so a second call for the same session changes nothing.
            if (sessao == null || sessao.Termino.HasValue)
            {
                return new Output { Encerrada = false };
            }

            // Termino takes the database's date and time and is saved before any filial is
            // released; if a release throws, Executar's catch calls Rollback.
            sessao.Termino = new ObterDataHoraBD().Executar(dbContext);
            dbContext.SaveChanges();

            foreach (var filial in ChaveFilialMonitorImpressaoDanfe.NormalizarFiliais(input.Filiais))
            {
                ChaveFilialMonitorImpressaoDanfe.Liberar(filial, dbContext);
            }

            return new Output { Encerrada = true };
        }
    }
}
