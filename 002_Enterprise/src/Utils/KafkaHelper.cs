/*
 * Checks whether the broker named by the MICROKAFKA_HOST and MICROKAFKA_PORT environment variables
 * answers a metadata request in time, with an async wrapper over the blocking check.
 */
using Confluent.Kafka;
using Enterprise.Logging;
using Enterprise.Utils;
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Enterprise.UseCases.Mensageria
{
    public static class KafkaHelper
    {
        private static Log log = new Log("KafkaHelper");

        public static async Task<bool> EstaDisponivel(int timeoutSeconds = 1)
        {
            // GetMetadata blocks, so the check runs on a thread-pool thread.
            return await Task.Run(() => EstaDisponivelSync(timeoutSeconds));
        }

        public static bool EstaDisponivelSync(int timeoutSeconds = 1)
        {
            try
            {
                // The timeout is given in seconds. The default of 1 gives 1000 ms timeouts and a 1
                // s metadata wait.
                var adminClientConfig = new AdminClientConfig
                {
                    BootstrapServers = Env._("MICROKAFKA_HOST") + ":" + Env._("MICROKAFKA_PORT"),
                    SocketTimeoutMs = timeoutSeconds * 1000,
                    ApiVersionRequestTimeoutMs = timeoutSeconds * 1000
                };

                using var adminClient = new AdminClientBuilder(adminClientConfig).Build();
                var metadata = adminClient.GetMetadata(TimeSpan.FromSeconds(timeoutSeconds));

                // The result is true only when at least one broker is listed. Null metadata or a
                // null broker list gives false.
                return metadata?.Brokers?.Count > 0;
            }
            catch (Exception ex)
            {
                log.Warn("Kafka indisponível: " + ex.Message);
                return false;
            }
        }
    }
}
