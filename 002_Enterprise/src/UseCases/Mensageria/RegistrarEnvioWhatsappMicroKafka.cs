/*
 * Publishes a bot WhatsApp message to the EnvioWhatsapp topic of the MicroKafka broker as
 * camel-case JSON, and returns true once the broker confirms delivery. The steps match the Api
 * registrar, but on failure this one only logs and returns the shared helper's error result,
 * adding no payload.
 */
using Confluent.Kafka;
using Enterprise.Logging;
using Enterprise.UseCases.Mensageria.Whatsapp;
using Enterprise.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Enterprise.UseCases.Mensageria
{
    /// <summary>
    /// Registra no MicroKafka uma mensagem de WhatsApp a ser enviada pelo MuWhatsappBot
    /// (método de envio BOT; o consumidor fica fora deste servidor).
    /// </summary>
    public class RegistrarEnvioWhatsappMicroKafka : IRegistrarEnvioWhatsappMicroKafka
    {
        public const string TOPICO = "EnvioWhatsapp";

        private Log log = new Log("RegistrarEnvioWhatsappMicroKafka");

        public async Task<ResultadoOperacao<bool>> Registrar(RegistrarEventoWhatsappInput dados)
        {
            try
            {
                // The broker address is read per call, and MessageMaxBytes caps the serialized
                // message size in bytes.
                var producerConfig = new ProducerConfig
                {
                    BootstrapServers = ObterEnderecoMicroKafka._(),
                    MessageMaxBytes = 31457280
                };

                // The producer lives only for this call and is disposed once the awaited send
                // finishes.
                using (var producer = new ProducerBuilder<Null, string>(producerConfig).Build())
                {
                    var mensagem = new Message<Null, string>
                    {
                        Value = JsonConvert.SerializeObject(dados, new JsonSerializerSettings
                        {
                            ContractResolver = new CamelCasePropertyNamesContractResolver()
                        })
                    };

                    // A failed delivery throws here, so true is returned only after the broker
                    // accepts the message.
                    await producer.ProduceAsync(TOPICO, mensagem);
                }

                return new ResultadoOperacao<bool>()
                {
                    Resultado = true,
                    Status = StatusOperacao.SUCESSO
                };
            }
            catch (Exception e)
            {
                log.Error($"Erro ao registrar whatsapp no MicroKafka: {e.Message}");
                // The log keeps only the exception message; the returned result is built entirely
                // by the shared helper.
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }
    }
}
