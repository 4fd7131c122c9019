/*
 * Publishes a MuWhatsapp Api send request to the EnvioWhatsappApi topic of the MicroKafka broker
 * as camel-case JSON, and waits for delivery before returning. Both success and failure carry a
 * ResultadoRegistroKafka; on failure the error is logged and its message is copied into that
 * result.
 */
using Confluent.Kafka;
using Enterprise.Logging;
using Enterprise.UseCases.Mensageria.WhatsappApi;
using Enterprise.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Enterprise.UseCases.Mensageria
{
    /// <summary>
    /// Registra no MicroKafka uma mensagem a ser enviada pela MuWhatsapp Api
    /// (cada mensagem leva o id do CONTROLEMENSAGERIA que a acompanha).
    /// </summary>
    public class RegistrarEnvioWhatsappApiMicroKafka : IRegistrarEnvioWhatsappApiMicroKafka
    {
        public const string TOPICO = "EnvioWhatsappApi";

        private Log log = new Log("RegistrarEnvioWhatsappApiMicroKafka");

        public async Task<ResultadoOperacao<ResultadoRegistroKafka>> Registrar(RegistrarEventoWhatsappApiInput dados)
        {
            try
            {
                // The broker address is read on every call. MessageMaxBytes sets the producer's
                // maximum message size in bytes, which bounds how large the serialized payload
                // with attachments may be.
                var producerConfig = new ProducerConfig
                {
                    BootstrapServers = ObterEnderecoMicroKafka._(),
                    MessageMaxBytes = 31457280
                };

                // A new producer is built per call and disposed after the awaited send, so no
                // producer is shared between calls.
                using (var producer = new ProducerBuilder<Null, string>(producerConfig).Build())
                {
                    // With a Null key, messages carry no key and the client picks the partition.
                    var mensagem = new Message<Null, string>
                    {
                        Value = JsonConvert.SerializeObject(dados, new JsonSerializerSettings
                        {
                            ContractResolver = new CamelCasePropertyNamesContractResolver()
                        })
                    };

                    // Awaiting ProduceAsync waits for the broker's delivery result; a delivery
                    // failure throws into the catch.
                    await producer.ProduceAsync(TOPICO, mensagem);
                }

                return ResultadoOperacao<ResultadoRegistroKafka>.Sucesso(new ResultadoRegistroKafka
                {
                    Sucesso = true,
                    Mensagem = "Mensagem registrada no MicroKafka."
                });
            }
            catch (Exception e)
            {
                log.Error($"Erro ao registrar whatsapp api no MicroKafka: {e.Message}");
                // Resultado is filled so the caller still gets Sucesso false and a text, falling
                // back to the exception message when the helper supplies none.
                var erro = ObterResultadoOperacaoParaExcecao<ResultadoRegistroKafka>.Obter(e);
                // o chamador grava a mensagem do resultado no CONTROLEMENSAGERIA
                erro.Resultado = new ResultadoRegistroKafka
                {
                    Sucesso = false,
                    Mensagem = erro.Erro?.Mensagem ?? e.Message
                };
                return erro;
            }
        }
    }
}
