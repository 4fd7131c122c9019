/*
 * Consumes note ids from NotaFiscalVendaEmitida-Nivel1, loads the sale invoice data for each and
 * republishes it on NotaFiscalVendaEmitida. When the load succeeded, it also flags the note as
 * sent and writes a history entry on its order. Iniciar loops forever; an error in one message is
 * logged and the loop continues with the next poll.
 */
using Confluent.Kafka;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Utils;

namespace Enterprise.Mensageria.EventHandlers
{
    public class NotaFiscalVendaEmitidaEventHandler
    {
        public void Iniciar(
            Func<EnterpriseDBContext> getDbContext
        )
        {
            var log = new Log("NotaFiscalVendaEmitidaEventHandler");
            log.Info("Iniciando NotaFiscalVendaEmitidaEventHandler");
            try
            {
                var configConsumer = new ConsumerConfig
                {
                    GroupId = "NotaFiscalVendaEmitida-Nivel1-ConsumerGroup",
                    BootstrapServers = ObterEnderecoMicroKafka._()
                };

                using (var consumer = new ConsumerBuilder<Ignore, string>(configConsumer).Build())
                {
                    consumer.Subscribe("NotaFiscalVendaEmitida-Nivel1");

                    while (true)
                    {
                        try
                        {
                            // Consume waits up to 1000 ms and yields null on timeout, in which
                            // case the iteration ends with continue.
                            var consumeResult = consumer.Consume(1000);

                            string? payload = TryOrGet._(() => consumeResult?.Message?.Value, null);
                            if (payload == null)
                                continue;
                            // System.Text.Json matches property names case-sensitively by default,
                            // so the payload must use the exact names idNota and oidUsuario. A
                            // missing name leaves 0.
                            int idNotaOriginal = System.Text.Json.JsonSerializer.Deserialize<DadosNota>(payload).idNota;
                            int dadosNotaOriginalOidUsuario = System.Text.Json.JsonSerializer.Deserialize<DadosNota>(payload).oidUsuario;

                            log.Debug($"id de nota recebido para processar: {idNotaOriginal}");

                            // Obter dados nota
                            var dadosNota = new UseCases.Mensageria.BuscarNotaFiscalVendaEmitida().Executar(
                                Convert.ToInt32(idNotaOriginal),
                                getDbContext()
                            );

                            var config = new ProducerConfig { BootstrapServers = ObterEnderecoMicroKafka._() };
                            using (var producer = new ProducerBuilder<Null, string>(config).Build())
                            {
                                // Waiting on ProduceAsync blocks until the broker answers, so the
                                // flag and history below are written only after delivery. The
                                // whole ResultadoOperacao is serialized, so it is published even
                                // when its Status is not SUCESSO.
                                producer.ProduceAsync("NotaFiscalVendaEmitida", new Message<Null, string> { Value = System.Text.Json.JsonSerializer.Serialize(dadosNota) }).Wait();
                                log.Debug($"dados da nota enviados");

                                var notaSalva = getDbContext().ComplementosNotaFiscalSaida
                                    .Find(Convert.ToInt32(idNotaOriginal));
                                // Both an existing note row and a SUCESSO status are required
                                // before EnviadoMensagem is set to 1.
                                if (notaSalva != null && dadosNota?.Status == StatusOperacao.SUCESSO)
                                {
                                    notaSalva.EnviadoMensagem = 1;
                                    getDbContext().Update(notaSalva);
                                    getDbContext().SaveChanges();
                                }

                                // registra histórico no pedido da nota de saída
                                var versao = Enterprise.Utils.ObterVersao._();
                                // The history goes to the order number, note number and series
                                // returned by the load, attributed to the user from the incoming
                                // payload. When the load did not succeed, no history is written.
                                ResultadoOperacao<Enterprise.Models.HistoricoPedido>? respHistoricoPedido = dadosNota?.Status == StatusOperacao.SUCESSO
                                    ? new Enterprise.UseCases.HistoricoPedido.GerarHistoricoPedido().Executar(
                                    new Enterprise.UseCases.HistoricoPedido.GerarHistoricoPedidoInput()
                                    {
                                        NumeroPedido = dadosNota.Resultado.NumeroPedido,
                                        Historico = $"Nota Fiscal: [{dadosNota.Resultado.NumeroNota}/{dadosNota.Resultado.Serie}] enviada para serviço de mensageria - " + $"API Enterprise | POST Evento/NotaFiscalSaida/NotaFiscalVendaEmitida  -  versão {versao}",
                                        OidUsuario = dadosNotaOriginalOidUsuario,
                                        DbContext = getDbContext()
                                    }) : null;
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
                // Reached only when building or subscribing the consumer fails; the method then
                // returns.
                log.Error(ObterStackTraceCompleta.Obter(ex));
            }
        }
    }

    public record DadosNota
    {
        public int idNota { get; set; }
        public int oidUsuario { get; set; }
    }
}
