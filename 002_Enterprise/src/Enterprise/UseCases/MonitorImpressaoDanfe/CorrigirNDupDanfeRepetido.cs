/*
 * Validates an order number and, inside a transaction, runs the duplicate-number correction for
 * that order, returning how many entries were corrected. Any exception rolls the transaction back
 * and becomes a failed result. Two helpers support string matching: one builds a trimmed
 * comparison key for an nDup value, and the other finds where a text repeats within the DANFE
 * duplicate field.
 */
using System;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    public partial class CorrigirNDupDanfeRepetido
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
            public int Corrigidas { get; set; }
        }

        private static string _ChaveDaDuplicata(string nDup)
        {
            // Null becomes an empty string, so null and blank values produce the same key; " 001 "
            // becomes "001".
            return (nDup ?? string.Empty).Trim();
        }

        /// Devolve o trecho do texto que começa na segunda ocorrência de "texto", ou null se não houver
        private static string _ObterTrechoAPartirDaSegundaOcorrencia(string texto, string nDupDanfe)
        {
            if (string.IsNullOrEmpty(texto) || string.IsNullOrEmpty(nDupDanfe))
            {
                return null;
            }

            var primeiraOcorrencia = nDupDanfe.IndexOf(texto, StringComparison.Ordinal);
            if (primeiraOcorrencia < 0)
            {
                return null;
            }

            // The second search starts after the end of the first match, so matches never overlap:
            // "aa" in "aaa" is first found at 0, nothing is found from index 2, and the result is
            // null.
            var segundaOcorrencia = nDupDanfe.IndexOf(texto, primeiraOcorrencia + texto.Length, StringComparison.Ordinal);
            if (segundaOcorrencia < 0)
            {
                return null;
            }

            // The ordinal search matches exact case; for texto "001" and "001 A 001 B  ", the
            // second match is at 6 and the result is "001 B".
            return nDupDanfe.Substring(segundaOcorrencia).TrimEnd();
        }
    }
}
