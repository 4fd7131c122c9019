/*
 * Runs a blocking Kafka consumer on the CobrancaPIXAPRAZO topic. It turns each JSON message into a
 * PixAPrazoInput and, depending on its Cancelar flag, either generates or cancels a Pix a prazo QR
 * code. Each message gets its own DI scope, which supplies the database context and transaction
 * context. These are passed to the use case together with freshly created email, Pix and
 * attachment collaborators. Results and timings are only logged, and a failure on one message is
 * logged while the loop moves on.
 */
using Confluent.Kafka;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Performance;
using Enterprise.UseCases.Anexo;
using Enterprise.UseCases.Evento.Contratos.PixAPrazo;
using Enterprise.UseCases.Mensageria;
using Enterprise.UseCases.Mensageria.PixAPrazo;
using Enterprise.UseCases.PixAPrazo.Common;
using Enterprise.Utils;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Enterprise.Mensageria.EventHandlers;

public class CobrancaPixAPrazoEventHandler
{
    private readonly Log log = new Log(nameof(CobrancaPixAPrazoEventHandler), enviarParaSaidaPadrao: true);

    /// <summary>
    /// Blocks the calling thread. The loop never exits on its own, so the method returns only if
    /// setup fails or an exception escapes the loop's own handler. Callers must run it on a
    /// dedicated thread or task.
    /// </summary>
    public void Iniciar(IServiceScopeFactory scopeFactory)
    {
        log.Info("Iniciando CobrancaPixAPrazoEventHandler");

        try
        {
            // Consumers sharing this GroupId split the topic's partitions between them.
            // MessageMaxBytes 31457280 is 30 × 1024 × 1024 bytes, a 30 MiB limit.
            var config = new ConsumerConfig
            {
                GroupId = "CobrancaPIXAPRAZO-ConsumerGroup",
                BootstrapServers = ObterEnderecoMicroKafka._(),
                MessageMaxBytes = 31457280
            };

            using var consumer = new ConsumerBuilder<Ignore, string>(config).Build();
            consumer.Subscribe("CobrancaPIXAPRAZO");

            while (true)
            {
                try
                {
                    // Waits up to 1000 ms. On timeout consumeResult is null, json comes out null
                    // and the loop polls again.
                    var consumeResult = consumer.Consume(1000);
                    var json = TryOrGet._(() => consumeResult?.Message?.Value, null);

                    if (json == null)
                        continue;

                    log.Info("Processando Json: " + json);

                    PixAPrazoInput pixAPrazo = JsonConvert.DeserializeObject<PixAPrazoInput>(json);

                    // A new scope per message gives each use-case run its own EnterpriseDBContext
                    // and ITransactionContext. Both are disposed when the block ends, so no
                    // tracked state carries into the next message.
                    using (var scope = scopeFactory.CreateScope())
                    {
                        EnterpriseDBContext dbContext = scope.ServiceProvider.GetRequiredService<EnterpriseDBContext>();
                        ITransactionContext transactionContext = scope.ServiceProvider.GetRequiredService<ITransactionContext>();

                        // A message that deserializes to null, or whose Cancelar equals neither
                        // true nor false, matches no branch and is only logged as raw JSON.
                        if (pixAPrazo != null && pixAPrazo.Cancelar == false)
                        {
                            log.Debug("IDIntegracao para processar: " + pixAPrazo.IDIntegracao);

                            var executionTime = MeasureExecutionTime.Execute(() => new GerarQRCodePixAPrazo().Executar(pixAPrazo, dbContext, transactionContext, new RegistrarEnvioEmailMicroKafka(), new PixClient(), new AnexarDocumento()));
                            var resultado = executionTime.Result;
                            log.Info($"Processando IDIntegracao {pixAPrazo.IDIntegracao} em {executionTime.ExecutionTimeInSeconds} ms");

                            if (resultado.Status == StatusOperacao.ERRO)
                                log.Error("Erro ao processar IDIntegracao " + pixAPrazo.IDIntegracao + ": " + resultado.Erro.Mensagem);
                            else
                                log.Info("IDIntegracao " + pixAPrazo.IDIntegracao + " processado com sucesso.");
                        }
                        else if (pixAPrazo != null && pixAPrazo.Cancelar == true)
                        {
                            log.Debug("IDIntegracao para processar: " + pixAPrazo.IDIntegracao);

                            var executionTime = MeasureExecutionTime.Execute(() => new CancelarQRCodePixAPrazo().Executar(pixAPrazo, dbContext, transactionContext, new RegistrarEnvioEmailMicroKafka(), new PixClient()));
                            var resultado = executionTime.Result;
                            log.Info($"Processando IDIntegracao {pixAPrazo.IDIntegracao} em {executionTime.ExecutionTimeInSeconds} ms");

                            if (resultado.Status == StatusOperacao.ERRO)
                                log.Error("Erro ao processar IDIntegracao " + pixAPrazo.IDIntegracao + ": " + resultado.Erro.Mensagem);
                            else
                                log.Info("IDIntegracao " + pixAPrazo.IDIntegracao + " cancelado com sucesso.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catching here keeps one bad message, such as invalid JSON or a throwing use
                    // case, from stopping the consumer.
                    log.Error(ObterStackTraceCompleta.Obter(ex));
                }
            }
        }
        catch (Exception ex)
        {
            log.Error(ObterStackTraceCompleta.Obter(ex));
        }
    }
}
