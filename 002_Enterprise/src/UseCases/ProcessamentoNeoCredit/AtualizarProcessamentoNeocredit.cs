/*
 * Updates a stored NeoCredit processing record and appends a history entry to it, inside a
 * transaction opened on the given context. Executar begins the transaction and runs the validation
 * pipeline. When the data is valid, _ContinuarAposValidacoes applies the update; otherwise
 * Executar builds an E000A error that carries the validation message. It commits in both cases and
 * rolls back only when an exception escapes, turning that exception into a result. Validation and
 * update both look the record up through the memoized _ObterProcessamentoPorId field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;

using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.UseCases.ProcessamentoNeoCredit.Contratos;

namespace Enterprise.UseCases.ProcessamentoNeoCredit
{
    public class AtualizarProcessamentoNeocredit
    {
        public ResultadoOperacao<ProcessamentoNeocreditOutput> Executar(int idProcessamento, AtualizarProcessamentoNeocreditInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Opened first so that the validation read and the later save run within the same
                // transaction.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = _ExecutarValidacoes(idProcessamento, dados, dbContext);

                var resultadoOperacao = resultadoValidacao.DadosValidos ? _ContinuarAposValidacoes(idProcessamento, dados, dbContext, transactionContext) : new ResultadoOperacao<ProcessamentoNeocreditOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = CoreConstants.CodigoErro.E000A.ToString(),
                        Mensagem = new ObterMensagemErro().Executar(
                            codigoErro: CoreConstants.CodigoErro.E000A.ToString(),
                            parametros: new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }
                        )
                    }
                };

                // Reached on both the success path and the validation-error path, so a failed
                // validation still ends with a commit, though nothing was saved in that case.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception e)
            {
                // Any exception from validation, the update or SaveChanges lands here; the
                // rollback closes the open transaction before the exception becomes an error
                // result.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<ProcessamentoNeocreditOutput>.Obter(e);
            }
        }

        /// <summary>
        /// Runs the rules in order against the id and the input and returns a result whose
        /// DadosValidos and Mensagem drive Executar. Example: id 5 with an existing record,
        /// OidStatus 38620 and Historico "ok" passes; OidStatus 12345 fails the list check with the
        /// "não é válido" message.
        /// </summary>
        public ResultadoValidacao<int> _ExecutarValidacoes(
            int idProcessamento,
            AtualizarProcessamentoNeocreditInput dados,
            EnterpriseDBContext dbContext
        )
        {
            Func<int, bool> ValidarOidStatusIntegracao = (int oid) =>
            {
                var lstOidsStatus = new List<int>()
                {
                    38618,
                    38619,
                    38620,
                    38621,
                    38680,
                    39849,
                    38681,
                    38682
                };

                // Find returns 0, the default for int, when no element matches, so for a positive
                // oid the equality holds only for listed values; the separate OidStatus > 0 rule
                // covers zero.
                var oidEncontrado = lstOidsStatus.Find(x => x == oid);
                return oidEncontrado == oid;
            };

            return new PipelineValidacoes<int>(idProcessamento)
                .Adicionar(_ => idProcessamento > 0, _ => $"O 'idProcessamento' deve ser maior que 0.")
                .Adicionar(_ => dados != null, _ => $"É obrigatório informar os dados para atualização (AtualizarProcessamentoNeocreditInput).")
                .Adicionar(_ => _ObterProcessamentoPorId((idProcessamento, dbContext)) != null, _ => $"ProcessamentoNeocredit não encontrado para o 'idProcessamento' [{idProcessamento}].")
                .Adicionar(_ => dados.OidStatus > 0, _ => $"O campo 'OidStatus' dos dados de entrada deve ser maior que 0.")
                .Adicionar(_ => ValidarOidStatusIntegracao(dados.OidStatus), _ => $"O 'OidStatus' dos dados de entrada [{dados.OidStatus}] não é válido.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Historico), _ => $"O campo 'Historico' ou 'Mensagem' dos dados de entrada não pode ser vazio.")
                .Executar();
        }

        private ResultadoOperacao<ProcessamentoNeocreditOutput> _ContinuarAposValidacoes(int idProcessamento, AtualizarProcessamentoNeocreditInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // Loads the record and sets its status fields before the history is attached.
            Enterprise.Models.ProcessamentoNeoCredit processamentoNeocredit = _AtualizarDadosProcessamento(idProcessamento, dados, dbContext);

            // A null collection is replaced by an empty list so that the Add below cannot fail.
            processamentoNeocredit.Historicos = processamentoNeocredit.Historicos ?? new List<HistoricoProcessamentoNeoCredit>();

            processamentoNeocredit.Historicos.Add(_GerarHistoricoProcessamento(idProcessamento, dados, dbContext));

            // Update marks the record and the entities reachable from it, including the new
            // history entry, for saving; SaveChanges writes them within the open transaction.
            dbContext.Update(processamentoNeocredit);
            dbContext.SaveChanges();

            return new ResultadoOperacao<ProcessamentoNeocreditOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Erro = null,
                Resultado = new ProcessamentoNeocreditOutput
                {
                    Processamento = processamentoNeocredit
                }
            };
        }

        /// <summary>
        /// Copies every history-related input field into a new row linked by idProcessamento;
        /// dbContext is not used here.
        /// </summary>
        private HistoricoProcessamentoNeoCredit _GerarHistoricoProcessamento(int idProcessamento, AtualizarProcessamentoNeocreditInput dados, EnterpriseDBContext dbContext)
        {
            return new HistoricoProcessamentoNeoCredit
            {
                IdProcessamentoNeoCredit = idProcessamento,
                OidStatus = dados.OidStatus,
                StatusNeocredit = dados.StatusNeocredit,
                Score = dados.Score,
                Merito = dados.Merito,
                Demerito = dados.Demerito,
                LimiteAprovado = dados.LimiteAprovado,
                Historico = dados.Historico,
                DataProcessamento = dados.DataProcessamento,
                JsonEnvio = dados.JsonEnvio,
                JsonRetorno = dados.JsonRetorno
            };
        }
        
        /// <summary>
        /// Only OidStatus, StatusNeocredit and AtualizadoEm change on the record itself, while the
        /// other input fields go only to the history row. The timestamp comes from ObterDataHoraBD,
        /// which is given the context.
        /// </summary>
        private Enterprise.Models.ProcessamentoNeoCredit _AtualizarDadosProcessamento(int idProcessamento, AtualizarProcessamentoNeocreditInput dados, EnterpriseDBContext dbContext)
        {
            var processamentoNeocredit = _ObterProcessamentoPorId((idProcessamento, dbContext));

            processamentoNeocredit.OidStatus = dados.OidStatus;
            processamentoNeocredit.StatusNeocredit = dados.StatusNeocredit;
            processamentoNeocredit.AtualizadoEm = new ObterDataHoraBD().Executar(dbContext);

            return processamentoNeocredit;
        }

        /// <summary>
        /// Query keyed by the (id, context) pair and wrapped by MemoizeOneArgument; as an instance
        /// field, it belongs to each AtualizarProcessamentoNeocredit object. SingleOrDefault yields
        /// null when no record has the id, which the validation reports, and throws when more than
        /// one matches.
        /// </summary>
        private Func<(int, EnterpriseDBContext), Enterprise.Models.ProcessamentoNeoCredit> _ObterProcessamentoPorId = new MemoizeOneArgument<(int, EnterpriseDBContext), Enterprise.Models.ProcessamentoNeoCredit>(
            input => 
                input.Item2.ProcessamentosNeoCredit!
                .Include(x => x.Historicos)
                .Where(x => x.Id == input.Item1)
                .SingleOrDefault()!
        ).Memoize();
    }
}
