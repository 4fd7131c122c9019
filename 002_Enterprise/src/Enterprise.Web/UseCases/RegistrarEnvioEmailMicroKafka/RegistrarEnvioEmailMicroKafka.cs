/*
 * Publishes an e-mail send event to the "EnvioEmail" Kafka topic. Each call uses a new producer,
 * sends the whole EventoEmailInput as camel-case JSON, awaits delivery and disposes the producer.
 */
using Confluent.Kafka;
using Enterprise.Logging;
using Enterprise.UseCases.Contratos;
using Enterprise.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Threading.Tasks;
using System;

namespace Enterprise.UseCases.Mensageria
{
    public class RegistrarEnvioEmailMicroKafka : IRegistrarEnvioEmailMicroKafka
    {
        private Log log = new Log("RegistrarEnvioEmailMicroKafka");

        /// <summary>
        /// Registrar is implemented explicitly, so it can only be called through an
        /// IRegistrarEnvioEmailMicroKafka reference, not through the concrete class.
        /// </summary>
        async Task<ResultadoOperacao<bool>> IRegistrarEnvioEmailMicroKafka.Registrar(EventoEmailInput dados)
        {
            try
            {
                #region Alternativa

                var producerConfig = new ProducerConfig
                {
                    BootstrapServers = ObterEnderecoMicroKafka._(),
                    MessageMaxBytes = 31457280
                };

                // Messages go to this topic with a Null key, so the producer's partitioner picks
                // the partition instead of any field of the e-mail.
                var TOPICO = "EnvioEmail";

                // Criar produtor
                using (var producer = new ProducerBuilder<Null, string>(producerConfig).Build())
                {
                    // Montar a mensagem que será enviado para o NC

                    var mensagem = new Message<Null, string>
                    {
                        Value = JsonConvert.SerializeObject(dados, new JsonSerializerSettings
                        {
                            ContractResolver = new CamelCasePropertyNamesContractResolver()
                        })
                    };

                    // Finalmente enviar para o NC
                    await producer.ProduceAsync(TOPICO, mensagem);
                }

                #endregion

                // Success here means the broker acknowledged the message, because ProduceAsync is
                // awaited before this point.
                return new ResultadoOperacao<bool>()
                {
                    Resultado = true,
                    Status = StatusOperacao.SUCESSO
                };
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }
    }
}
