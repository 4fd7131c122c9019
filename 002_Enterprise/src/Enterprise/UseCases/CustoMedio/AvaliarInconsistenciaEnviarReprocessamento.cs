/*
 * Validates a request to send invoices for average-cost reprocessing and, when it is valid, runs
 * the continuation step inside a database transaction. Validation happens first and outside the
 * transaction. If validation fails, the method returns a failure result carrying an E000A error.
 * Otherwise it begins the transaction, runs the continuation and commits. Any exception rolls back
 * and becomes a failure result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Services;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Transactions;

namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
    {
        public ResultadoOperacao<AvaliarInconsistenciaEnviarReprocessamento.Output> Executar(AvaliarInconsistenciaEnviarReprocessamento.Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD, IValidarNotaDentroPeriodoContabil validarNotaDentroPeriodoContabil)
        {
            try
            {
                // Checking input before BeginTransaction means invalid input returns a failure
                // without ever opening a transaction.
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                transactionContext.BeginTransaction(dbContext);
                // Commit is reached only if the continuation returns normally; an exception skips
                // it and goes to the catch.
                var result = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDataHoraBD, validarNotaDentroPeriodoContabil));
                transactionContext.Commit();
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions are turned into a failure result instead of being rethrown, so
                // callers always receive a ResultadoOperacao.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static bool _ExecutarValidacoes(AvaliarInconsistenciaEnviarReprocessamento.Input input, out ErroSistema erroSistema)
        {
            // Bounds are strict: NumeroOrdem 7 fails and 8 passes. UsuarioOid accepts 1 or
            // anything above 7, so 2 through 7 are rejected. CodigoMotivo must be both a defined
            // member and positive, so a defined zero member is still refused.
            ResultadoValidacao<Input> resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.NotasFiscais?.Count > 0, "Não foram informadas as notas fiscais para enviar para o reprocessamento do custo médio.")
                .Adicionar(p => p.NotasFiscais.All(q => q.NumeroOrdem > 7), p => $"Campo \"{nameof(InputItem.NumeroOrdem)}\" deve ser maior que {7}.")
                .Adicionar(p => p.NotasFiscais.All(q => q.TipoNotaFiscal == "E" || q.TipoNotaFiscal == "S"), p => "Campo \"TipoNotaFiscal\" deve ser \"E\" ou \"S\".")
                .Adicionar(p => p.NotasFiscais.All(q => Enum.IsDefined(q.Situacao)), p => "Campo \"Situacao\" com valor inválido.")
                .Adicionar(p => p.NotasFiscais.All(q => Enum.IsDefined(q.CodigoMotivo) && (int)q.CodigoMotivo > 0), p => "Campo \"CodigoMotivo\" com valor inválido.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(p.Historico), p => $"Campo \"{nameof(Input.Historico)}\" é obrigatório.")
                .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message fills the %mensagem placeholder of the E000A template.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem
                    })
                };

                return false;
            }

            // The out parameter must be assigned on every path, so success leaves it null.
            erroSistema = null;
            return true;
        }
    }
}
