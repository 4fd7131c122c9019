/*
 * Consumes e-mail requests from the Kafka topic EnvioEmail, sends each one and records the outcome
 * where the message's e-mail type points. Iniciar loops forever, opening a DI scope and an
 * EnterpriseDBContext per poll and passing them to ProcessarMensagemEnvioEmail, then sleeps so
 * that sends are spaced by the sending company's configured rate. ProcessarMensagemEnvioEmail
 * deserializes the payload, calls EnviarEmail and hands the result to _ProcessarRetornoEnvioEmail.
 * That method routes through _IncluirHistoricos to one of four history writers, each of which
 * folds its use case result into a ResultadoOperacao<bool>.
 */
using Confluent.Kafka;
using Enterprise.DB;
using static Enterprise.Utils.Parametros;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases;
using Enterprise.UseCases.Email;
using Enterprise.UseCases.HistoricoBoletoEmail;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.HistoricoPedidoCompra;
using Enterprise.UseCases.Mensageria.Gerenciador;
using Enterprise.Utils;
using Enterprise.Logging;
using Enterprise.Performance;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Mensageria.EventHandlers
{
    public class EnvioEmailEventHandler
    {
        private Log log = new Log("EnvioEmailEventHandler");

        /// <summary>
        /// Never returns, because the loop has no exit. An error in one iteration is logged and
        /// polling continues. Only a failure while building or subscribing the consumer reaches the
        /// outer catch, which ends the method.
        /// </summary>
        public void Iniciar(IServiceScopeFactory scopeFactory)
        {
            // Returns the pause, in whole seconds, between sends for a company: 60 divided by its
            // TAXA_ENVIO_EMAILS_POR_MINUTO parameter, using integer division. The parameter is
            // read in a scope of its own. A value of 20 gives 3; a value of 7 gives 8.
            Func<int, int> ObterTaxaDeEnvioDeEmailsPorMinuto = (int oidEmpresa) =>
            {
                ObterParametroInput parametroInput = new ObterParametroInput() { NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Empresa.TAXA_ENVIO_EMAILS_POR_MINUTO, OidItem = oidEmpresa };
                using (var scope = scopeFactory.CreateScope())
                {
                    var dbContext = scope.ServiceProvider.GetRequiredService<EnterpriseDBContext>();
                    return 60 / Convert.ToInt32( new ObterParametros().Executar(parametroInput, dbContext, true).Resultado.Valor );
                }
            };

            // Gives the milliseconds still to wait after a send: the pause minus the seconds the
            // send took, floored at zero. With a 3 second pause and a 1 second send, (3 - 1) *
            // 1000 = 2000. With a 5 second send, the result is 0.
            Func<int, int, int> TempoEmMsParaProximaExecucao = (int oidEmpresa, int tempoUltimaExecucaoEmSegundos) =>
            {
                return Math.Max( 0, ObterTaxaDeEnvioDeEmailsPorMinuto(oidEmpresa) - tempoUltimaExecucaoEmSegundos) * 1000;
            };

            log.Info("Iniciando EnvioEmailEventHandler");
            try
            {
                // MessageMaxBytes is set to 31457280, which is 30 * 1024 * 1024 bytes.
                var config = new ConsumerConfig
                {
                    GroupId = "EnvioEmail-ConsumerGroup",
                    BootstrapServers = ObterEnderecoMicroKafka._(),
                    MessageMaxBytes = 31457280
                };

                using (var consumer = new ConsumerBuilder<Ignore, string>(config).Build())
                {
                    consumer.Subscribe("EnvioEmail");
                    while (true)
                    {
                        try
                        {
                            // Each iteration gets its own scope, so each message is handled with a
                            // fresh EnterpriseDBContext that is disposed before the next poll.
                            using (var scope = scopeFactory.CreateScope())
                            {
                                var dbContext = scope.ServiceProvider.GetRequiredService<EnterpriseDBContext>();

                                var atual = MeasureExecutionTime.Execute(() => ProcessarMensagemEnvioEmail(consumer, dbContext));
                                // A null result means nothing was consumed, so the loop polls
                                // again without sleeping. Otherwise the pause uses the OidEmpresa
                                // of the message just sent and the seconds measured by
                                // MeasureExecutionTime.
                                if (atual.Result != null)
                                    Thread.Sleep(TempoEmMsParaProximaExecucao(atual.Result.Dados.OidEmpresa, atual.ExecutionTimeInSeconds));
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error(ObterStackTraceCompleta.Obter(ex));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ObterStackTraceCompleta.Obter(ex));
            }
        }

        /// <summary>
        /// Handles at most one message per call and returns null when the poll yields no payload.
        /// </summary>
        public ProcessarMensagemEnvioEmailResultado ProcessarMensagemEnvioEmail(IConsumer<Ignore, string> consumer, EnterpriseDBContext dbContext)
        {
            // Consume returns null when no message arrives within 1000 ms, and the
            // null-conditional chain then gives a null payload.
            var consumeResult = consumer.Consume(1000);
            string? payload = TryOrGet._(() => consumeResult?.Message?.Value, null);
            if (payload == null)
                return null;

            var dados = JsonConvert.DeserializeObject<EventoEmailInput>(payload);

            log.Info("Enviando e-mail: " + dados.Assunto);
            // History is recorded for failed sends as well as successful ones, and the summary it
            // returns is what gets logged.
            var resultado = new EnviarEmail()._(dados);
            log.Info(_ProcessarRetornoEnvioEmail(resultado, dados, dbContext));
            return new ProcessarMensagemEnvioEmailResultado() { ResultadoEnvio = resultado, Dados = dados };
        }

        /// <summary>
        /// Writes the history inside a TransactionContext created for this message, then builds the
        /// log text. Because it is a verbatim interpolated string, the text keeps its line breaks
        /// and indentation. An error message follows each status only when that Resultado is false.
        /// </summary>
        public string _ProcessarRetornoEnvioEmail(ResultadoOperacao<bool> resultadoEnvioEmail, EventoEmailInput? dados, EnterpriseDBContext dbContext)
        {
            var AtualizarHistorico = _IncluirHistoricos(resultadoEnvioEmail, dados, dbContext, new Enterprise.DB.TransactionContext.TransactionContext());
            return @$"E-mail {dados.Assunto} enviado com [{resultadoEnvioEmail.Status}].
                    {(resultadoEnvioEmail.Resultado ? string.Empty : ": " + resultadoEnvioEmail.Erro.Mensagem)} 
                    | Inclusão de histórico executada com [{AtualizarHistorico.Status}].
                    {(AtualizarHistorico.Resultado ? string.Empty : ": " + AtualizarHistorico.Erro.Mensagem)}";
        }

        /// <summary>
        /// Builds the history text for order, purchase-order and boleto entries. The failure form
        /// embeds the send error, and both forms end with the version from ObterVersao._.
        /// </summary>
        public string _ObterMensagemHistorico(ResultadoOperacao<bool> resultadoEnvioEmail)
        {
            return resultadoEnvioEmail.Resultado
                ? "Email enviado com sucesso" + " | EnvioEmailEventHandler" + $" API Enterprise - versão {ObterVersao._()}."
                : $"Falha no envio do email [{resultadoEnvioEmail.Erro.Mensagem}] | EnvioEmailEventHandler" + $" API Enterprise - versão {ObterVersao._()}.";
        }

        /// <summary>
        /// Routes by dados.TipoEmail, compared with TipoEmail member names. If
        /// IdentificadorTipoEmail is zero or less, TipoEmail is null or empty, or Enum.IsDefined
        /// finds no member with that exact name, nothing is written and success is returned.
        /// ORCAMENTO goes to order history, PEDIDO_COMPRA to purchase-order history, MENSAGERIA to
        /// the messaging control, and every other defined name to boleto history. Example:
        /// TipoEmail "PEDIDO_COMPRA" with IdentificadorTipoEmail 123 writes a history on purchase
        /// order 123.
        /// </summary>
        public ResultadoOperacao<bool> _IncluirHistoricos(ResultadoOperacao<bool> resultadoEnvioEmail, EventoEmailInput? dados, EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            return (dados.IdentificadorTipoEmail <= 0) || (string.IsNullOrEmpty(dados?.TipoEmail)) || (!Enum.IsDefined(typeof(TipoEmail), dados.TipoEmail))
                ? new ResultadoOperacao<bool>() { Status = StatusOperacao.SUCESSO, Resultado = true, Erro = null }

                : dados.TipoEmail == TipoEmail.ORCAMENTO.ToString()
                    ? _IncluirHistoricoOrcamento(resultadoEnvioEmail: resultadoEnvioEmail, numeroPedido: dados.IdentificadorTipoEmail, oidUsuario: dados.OidUsuario, dbContext: dbContext)

                    : dados.TipoEmail == TipoEmail.PEDIDO_COMPRA.ToString()
                        ? _IncluirHistoricoPedidoCompra(resultadoEnvioEmail: resultadoEnvioEmail, numeroPedidoCompra: dados.IdentificadorTipoEmail, oidUsuario: dados.OidUsuario, dbContext: dbContext, transactionContext: transactionContext)

                        : dados.TipoEmail == TipoEmail.MENSAGERIA.ToString()
                            ? _IncluirHistoricoMensageria(resultadoEnvioEmail: resultadoEnvioEmail, dados: dados, dbContext: dbContext, transactionContext: transactionContext)

                            : _IncluirHistoricoBoleto(resultadoEnvioEmail: resultadoEnvioEmail, idControleBoletoEmail: dados.IdentificadorTipoEmail, oidUsuario: dados.OidUsuario, dbContext: dbContext, transactionContext: transactionContext);
        }

        /// <summary>
        /// Resultado is true only when the use case status is SUCESSO, and any error is copied with
        /// a prefix naming the order history. The other writers map their results the same way.
        /// This one passes the DB context inside its input and takes no transaction context.
        /// </summary>
        public ResultadoOperacao<bool> _IncluirHistoricoOrcamento(ResultadoOperacao<bool> resultadoEnvioEmail, int numeroPedido, int oidUsuario, EnterpriseDBContext dbContext)
        {
            ResultadoOperacao<Enterprise.Models.HistoricoPedido> respHistoricoPedido = new GerarHistoricoPedido().Executar(new GerarHistoricoPedidoInput()
            {
                NumeroPedido = numeroPedido,
                Historico = _ObterMensagemHistorico(resultadoEnvioEmail),
                OidUsuario = oidUsuario,
                DbContext = dbContext
            });

            return new ResultadoOperacao<bool>()
            {
                Status = respHistoricoPedido.Status,
                Resultado = respHistoricoPedido.Status == StatusOperacao.SUCESSO,
                Erro = respHistoricoPedido.Erro == null ? null : new ErroSistema()
                {
                    CodigoErro = respHistoricoPedido.Erro.CodigoErro,
                    Mensagem = "Erro ao gravar histórico pedido: " + respHistoricoPedido.Erro.Mensagem,
                }
            };
        }

        public ResultadoOperacao<bool> _IncluirHistoricoPedidoCompra(ResultadoOperacao<bool> resultadoEnvioEmail, int numeroPedidoCompra, int oidUsuario, EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            ResultadoOperacao<Enterprise.Models.HistoricoPedidoCompra> respHistoricoPedidoCompra = new GerarHistoricoPedidoCompra().Executar(new GerarHistoricoPedidoCompraInput()
            {
                NumeroPedido = numeroPedidoCompra,
                Historico = _ObterMensagemHistorico(resultadoEnvioEmail),
                OidUsuario = oidUsuario
            }, dbContext, transactionContext);
            return new ResultadoOperacao<bool>()
            {
                Status = respHistoricoPedidoCompra.Status,
                Resultado = respHistoricoPedidoCompra.Status == StatusOperacao.SUCESSO,
                Erro = respHistoricoPedidoCompra.Erro == null ? null : new ErroSistema()
                {
                    CodigoErro = respHistoricoPedidoCompra.Erro.CodigoErro,
                    Mensagem = "Erro ao gravar histórico pedido de compra: " + respHistoricoPedidoCompra.Erro.Mensagem,
                }
            };
        }

        public ResultadoOperacao<bool> _IncluirHistoricoBoleto(ResultadoOperacao<bool> resultadoEnvioEmail, int idControleBoletoEmail, int oidUsuario, EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            // SituacaoEnvio is 1 after a successful send and 2 after a failed one. SituacaoErro is
            // 1 after a failure and 0 after success.
            var atualizaControleEnvioEmailInput = new AtualizarEnvioControleBoletoEmailInput()
            {
                SituacaoEnvio = resultadoEnvioEmail.Resultado ? 1 : 2,
                SituacaoErro = !resultadoEnvioEmail.Resultado ? 1 : 0
            };
            ResultadoOperacao<Enterprise.Models.HistoricoBoletoEmail> respHistoricoBoleto = new GerarHistoricoBoletoEmail().Executar(new GerarHistoricoBoletoEmailInput()
            {
                IdControleBoletoEmail = idControleBoletoEmail,
                OidUsuario = oidUsuario,
                Historico = _ObterMensagemHistorico(resultadoEnvioEmail),
                AtualizarControleBoletoEmail = true,
                AtualizarEnvioControleBoletoEmailInput = atualizaControleEnvioEmailInput
            }, dbContext, transactionContext);
            return new ResultadoOperacao<bool>()
            {
                Status = respHistoricoBoleto.Status,
                Resultado = respHistoricoBoleto.Status == StatusOperacao.SUCESSO,
                Erro = respHistoricoBoleto.Erro == null ? null : new ErroSistema()
                {
                    CodigoErro = respHistoricoBoleto.Erro.CodigoErro,
                    Mensagem = "Erro ao gravar histórico boleto email: " + respHistoricoBoleto.Erro.Mensagem,
                }
            };
        }

        /// <summary>
        /// Instead of a text history, updates the messaging control record whose Id is
        /// IdentificadorTipoEmail. It stores the send result as JSON, a status, the database time
        /// from ObterDataHoraBD and a note.
        /// </summary>
        public ResultadoOperacao<bool> _IncluirHistoricoMensageria(ResultadoOperacao<bool> resultadoEnvioEmail, EventoEmailInput dados, EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            var agora = new ObterDataHoraBD().Executar(dbContext);

            // Erro?. keeps ErroMensagem null when the result carries no error object.
            var retornoRequisicao = JsonConvert.SerializeObject(new
            {
                Status = resultadoEnvioEmail.Status,
                Resultado = resultadoEnvioEmail.Resultado,
                ErroMensagem = resultadoEnvioEmail.Erro?.Mensagem
            });

            // The doubled braces are escapes, so the note contains literal braces around the
            // handler name and version.
            var observacao = resultadoEnvioEmail.Resultado
                    ? $"E-mail processado com sucesso" + $" {{EnvioEmailEventHandler API Enterprise - versão {ObterVersao._()}}}."
                    : $"Falha no envio do e-mail [{resultadoEnvioEmail.Erro?.Mensagem}] {{EnvioEmailEventHandler" + $" API Enterprise - versão {ObterVersao._()}}}.";

            // Sends a one-item list with status ENVIADO or ERRO_ENVIO_MENSAGEM and with
            // IncrementarTentativas set.
            ResultadoOperacao<List<AtualizarStatusMensageriaOutput>> respAtualizarContextIntegracao = new AtualizarStatusMensageria().Executar(new List<AtualizarStatusMensageriaInput>()
            {
                new AtualizarStatusMensageriaInput {
                    Id = dados.IdentificadorTipoEmail,
                    RetornoRequisicao = retornoRequisicao,
                    Status = resultadoEnvioEmail.Resultado ? "ENVIADO":"ERRO_ENVIO_MENSAGEM",
                    EnviadoEm = agora,
                    IncrementarTentativas = true,
                    Observacao = observacao
                }
            }, dados.OidUsuario, dbContext, transactionContext);

            return new ResultadoOperacao<bool>()
            {
                Status = respAtualizarContextIntegracao.Status,
                Resultado = respAtualizarContextIntegracao.Status == StatusOperacao.SUCESSO,
                Erro = respAtualizarContextIntegracao.Erro == null ? null : new ErroSistema()
                {
                    CodigoErro = respAtualizarContextIntegracao.Erro.CodigoErro,
                    Mensagem = "Erro ao atualizar controle de mensageria: " + respAtualizarContextIntegracao.Erro.Mensagem,
                }
            };
        }
    }

    /// <summary>
    /// Carries the event and the send result back to Iniciar, which reads Dados.OidEmpresa to look
    /// up the sending rate.
    /// </summary>
    public class ProcessarMensagemEnvioEmailResultado
    {
        public EventoEmailInput Dados { get; set; }
        public ResultadoOperacao<bool> ResultadoEnvio { get; set; }
    }
}
