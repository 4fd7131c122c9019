/*
 * Sends one stored NeoCredit processing record to an external credit-analysis service through an
 * injected communication interface, then records the outcome on that record. Executar opens a
 * transaction and checks that the id is positive, that the record exists and that its status is
 * PENDENTE_ENVIO. If those checks pass, it builds the payload from the record, sends it and hands
 * the result to the AtualizarProcessamentoNeocredit use case. A failed validation becomes error
 * E000A, and any exception rolls the transaction back and is turned into an error result instead
 * of being rethrown. All record lookups go through the _ObterProcessamentoPorId delegate, keyed by
 * the (id, context) pair.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.ProcessamentoNeoCredit.Contratos;
using Enterprise.UseCases.REST;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Newtonsoft.Json;
using static Enterprise.Utils.Parametros.SistemaVendas;

namespace Enterprise.UseCases.ProcessamentoNeoCredit
{
    public class EnviarProcessamentoNeocredit
    {
        public ResultadoOperacao<ProcessamentoNeocreditOutput?> Executar(int idProcessamento, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IComunicacaoNeocredit<EnvioNeocreditInput, EnvioProcessamentoNeocreditOutput> comunicacaoNeocredit)
        {
            try
            {
                // The transaction starts before validation, so the reads and the later status
                // update share one transaction. It is committed on the validation-failure path
                // too, where this class calls no update.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacoes = _ExecutarValidacoes(idProcessamento, dbContext);

                ResultadoOperacao<ProcessamentoNeocreditOutput?> retorno;

                if (resultadoValidacoes.DadosValidos)
                {
                    retorno = _ContinuarAposValidacoes(idProcessamento, dbContext, transactionContext, comunicacaoNeocredit);
                }
                else
                {
                    // The validation pipeline's message is substituted into the E000A template at
                    // the "%mensagem" placeholder.
                    retorno = new ResultadoOperacao<ProcessamentoNeocreditOutput?>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoValidacoes.Mensagem }
                            })
                        }
                    };
                }

                transactionContext.Commit();
                return retorno;
            }
            catch (Exception ex)
            {
                // Covers exceptions from validation, payload building, sending and updating alike;
                // the caller always gets a ResultadoOperacao.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<ProcessamentoNeocreditOutput?>.Obter(ex);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(int idProcessamento, EnterpriseDBContext dbContext)
        {
            // The rules are added in order: positive id, record found, then status equal to
            // PENDENTE_ENVIO. Each message builder supplies the text that ends up in Mensagem when
            // its predicate fails.
            return new PipelineValidacoes<int>(idProcessamento)
                .Adicionar(_ => idProcessamento > 0, _ => $"O 'idProcessamento' deve ser maior que 0.")
                .Adicionar(_ => _ObterProcessamentoPorId((idProcessamento, dbContext)) is not null, _ => $"ProcessamentoNeocredit não encontrado para o 'idProcessamento' [{idProcessamento}].")
                .Adicionar(_ => _ObterProcessamentoPorId((idProcessamento, dbContext)).OidStatus == Oid.StatusIntegracao.PENDENTE_ENVIO, _ => $"O registro de ProcessamentoNeocredit não pode ser enviado pois seu status é diferente de 38618 - Pendente Envio. Status atual: [{_ObterProcessamentoPorId((idProcessamento, dbContext)).OidStatus}].")
                .Executar();
        }

        private ResultadoOperacao<ProcessamentoNeocreditOutput?> _ContinuarAposValidacoes(int idProcessamento, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IComunicacaoNeocredit<EnvioNeocreditInput, EnvioProcessamentoNeocreditOutput> comunicacaoNeocredit)
        {
            // The logger is called with the send error message, or with an empty string when the
            // send returned no error.
            var log = new Log("Envio Neocredit");
            var dadosEnvio = _MontarEnvioNeocredit(idProcessamento, dbContext);

            var retornoEnvioNeocredit = comunicacaoNeocredit.EnviarProcessamento(dadosEnvio);
            log.Error(retornoEnvioNeocredit.Erro?.Mensagem ?? "");
            // The status update runs whether or not the send succeeded, so a failed send is still
            // persisted, marked as PROCESSADO_COM_ERRO.
            var resultadoAtualizarProcessamento = _AtualizarStatusProcessamento(idProcessamento, dadosEnvio, retornoEnvioNeocredit, dbContext, transactionContext);


            // Status is SUCESSO only when both the send and the update succeeded. Resultado comes
            // from the update alone, even if the send failed. E000C joins both messages with " |
            // ", and a missing side becomes empty. For example, a send error "timeout" with no
            // update error gives "timeout | ".
            var retorno = new ResultadoOperacao<ProcessamentoNeocreditOutput?>
            {
                Status = retornoEnvioNeocredit.Status == StatusOperacao.SUCESSO && resultadoAtualizarProcessamento.Status == StatusOperacao.SUCESSO ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
                Resultado = resultadoAtualizarProcessamento.Status == StatusOperacao.SUCESSO ? resultadoAtualizarProcessamento.Resultado : null,
                Erro = retornoEnvioNeocredit.Erro == null && resultadoAtualizarProcessamento.Erro == null ? null : new ErroSistema
                {
                    CodigoErro = "E000C",
                    Mensagem = retornoEnvioNeocredit?.Erro?.Mensagem + " | " + resultadoAtualizarProcessamento?.Erro?.Mensagem
                }
            };

            return retorno;
        }

        private ResultadoOperacao<ProcessamentoNeocreditOutput?> _AtualizarStatusProcessamento(int idProcessamento, EnvioNeocreditInput dadosEnvioNeocredit, ResultadoOperacao<EnvioProcessamentoNeocreditOutput> retornoEnvioApiNeocredit, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // The exact payload is serialized with Newtonsoft so the stored request matches what
            // was sent. JsonRetorno stays null when the send produced no Resultado.
            var entradaAtualizarUseCase = new AtualizarProcessamentoNeocreditInput
            {
                OidStatus = retornoEnvioApiNeocredit.Status == StatusOperacao.SUCESSO ? Oid.StatusIntegracao.ENVIADO : Oid.StatusIntegracao.PROCESSADO_COM_ERRO,
                Historico = retornoEnvioApiNeocredit.Status == StatusOperacao.SUCESSO ? "ENVIADO COM SUCESSO" : ("Erro ao enviar processamento para API Neocredit: " + retornoEnvioApiNeocredit.Erro?.Mensagem),
                JsonEnvio = JsonConvert.SerializeObject(dadosEnvioNeocredit),
                JsonRetorno = retornoEnvioApiNeocredit.Resultado?.JsonRetorno
            };

            // Persistence is delegated to AtualizarProcessamentoNeocredit on the same dbContext
            // and transactionContext, so the update joins the transaction opened in Executar.
            return new AtualizarProcessamentoNeocredit().Executar(idProcessamento, entradaAtualizarUseCase, dbContext, transactionContext);
        }

        /// <summary>
        /// Builds a request holding exactly one DadosNeocreditInput entry, filled from the
        /// processing record.
        /// </summary>
        public EnvioNeocreditInput _MontarEnvioNeocredit(int idProcessamento, EnterpriseDBContext dbContext)
        {
            // Only dots and dashes are stripped before the length test, and more than 11
            // characters means PJ. "123.456.789-01" becomes 11 digits and gives PF.
            // "12.345.678/0001-90" keeps its slash, becomes 15 characters and gives PJ.
            Func<Models.ProcessamentoNeoCredit, string> obterTipoPessoa = (processamento) => processamento.Documento.Replace(".", "").Replace("-", "").Length > 11 ? "PJ" : "PF";
            // The token parameter is read only when the Authorization header is built. The value
            // is null if the parameter lookup yields no Resultado.
            Func<string> obterTokenNeocredit = () => new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = Cliente.NEOCREDIT_TOKEN_API_ENTERPRISE,
                OidItem = 1
            }, dbContext, true)?.Resultado?.Valor;
            var processamento = _ObterProcessamentoPorId((idProcessamento, dbContext));
            var dadosEnvioNeocredit = new EnvioNeocreditInput
            {
                Dados = new List<DadosNeocreditInput>
                {
                    new DadosNeocreditInput
                    {
                        // A NumeroPedido above 0 marks the order as blocked and sends the number
                        // as text, otherwise an empty string is sent. A null DataPrimeiraCompra
                        // marks a new client. The callback URL is the WEB_HOOK_URL environment
                        // variable followed by "/{id}/Processar".
                        TipoCliente = obterTipoPessoa(processamento),
                        Documento = processamento.Documento,
                        PedidoBloqueado = processamento.NumeroPedido > 0,
                        NumeroPedido = (processamento.NumeroPedido > 0) ? processamento.NumeroPedido.ToString() : string.Empty,
                        ClienteNovo = processamento.DataPrimeiraCompra is null,
                        UrlCallbackWebHook = $"{Environment.GetEnvironmentVariable("WEB_HOOK_URL")}/{idProcessamento}/Processar",
                        HeadersWebHook = new CustomHeadersCallbackWebHook
                        {
                            Authorization = obterTokenNeocredit()
                        },
                        Dados = new DadosAnaliseNeocredit
                        {
                            Renda = processamento.Renda,
                            Profissao = processamento.Profissao,
                            DataPrimeiraCompra = processamento.DataPrimeiraCompra?.ToString("dd/MM/yyyy") ?? string.Empty,
                            ValorMedioCompra = processamento.ValorMedioCompra,
                            ValorTotalComprasPrazo = processamento.ValorCompraPrazo,
                            TotalAVencer = processamento.ValorVencer,
                            LimiteCredito = processamento.ValorLimiteCredito,
                            NumeroComprasAPrazo = processamento.ComprasAPrazo,
                            NumeroPagamentosAtrasados = processamento.PagamentoAtrasado,
                            MediaAtraso = processamento.MediaAtraso
                        }
                    }
                }
            };

            return dadosEnvioNeocredit;
        }

        /// <summary>
        /// Looks up the record by Id with SingleOrDefault, which gives null when no row matches and
        /// throws if several do. The lambda is wrapped in MemoizeOneArgument and Memoize, keyed by
        /// the (id, context) tuple.
        /// </summary>
        Func<(int idProcessamento, EnterpriseDBContext dbContext), Models.ProcessamentoNeoCredit> _ObterProcessamentoPorId = new MemoizeOneArgument<(int idProcessamento, EnterpriseDBContext dbContext), Models.ProcessamentoNeoCredit>(input =>
        {
            var processamento = input.dbContext.ProcessamentosNeoCredit
                .Where(x => x.Id == input.idProcessamento)
                .SingleOrDefault();

            // DisposeEntity is applied to the fetched record before it is returned, including when
            // the record is null.
            input.dbContext.DisposeEntity(processamento);

            return processamento;
        }).Memoize();

    }
}
