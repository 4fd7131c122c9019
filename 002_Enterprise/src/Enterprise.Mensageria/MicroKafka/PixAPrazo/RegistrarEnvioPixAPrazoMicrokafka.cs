/*
 * Publishes a PIX a Prazo input to the Kafka topic "CobrancaPIXAPRAZO" as camel-case JSON with no
 * message key. A new producer is built and disposed on each call.
 */
using Confluent.Kafka;
using Enterprise.Logging;
using Enterprise.UseCases.Evento.Contratos.PixAPrazo;
using Enterprise.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Enterprise.UseCases.Mensageria.PixAPrazo
{
	public class RegistrarEnvioPixAPrazoMicrokafka : IRegistrarEnvioPixAPrazoMicrokafka
	{
		Log log = new Log("CobrancaPixAPrazoEventRegister", null, true);

		public async Task<ResultadoOperacao<bool>> Registrar(PixAPrazoInput dados)
		{
			try
			{
				log.Info($"Iniciando Registro dados input = {dados}");

				// 31457280 bytes is 30 × 1024 × 1024, the largest message this producer accepts.
				var config = new ProducerConfig { BootstrapServers = ObterEnderecoMicroKafka._() , MessageMaxBytes = 31457280};

				using (var producer = new ProducerBuilder<Null, string>(config).Build())
				{
					// Awaiting ProduceAsync waits for the delivery result. A delivery failure
					// throws and is turned into an error result by the catch.
					await producer.ProduceAsync("CobrancaPIXAPRAZO", new Message<Null, string> { Value = JsonConvert.SerializeObject(dados, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }) });
				}

				return new ResultadoOperacao<bool>() { Resultado = true, Status = StatusOperacao.SUCESSO };

			}
			catch (Exception ex)
			{
				log.Error($"Exceção ao registrar Evento CobrancaPixAPrazo: {ex}");
				return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
			}

		}
	}
}
