/*
 * Checks whether the MuDllRest service is reachable. It reads the service address and port from
 * environment variables, builds a URI to its WeatherForecast path and sends a GET through
 * JsonHttpClient. The result is true with SUCCESS status only when the response has status 200 and
 * non-null data. Every other outcome, including thrown exceptions, goes through
 * enviarMensagemDeErro, which wraps the text in error code E000C.
 */
using Enterprise.REST.Comum;
using Enterprise.UseCases.Erros;
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.MuDllRest
{
    public class ValidarDisponibilidadeMuDllRest
    {
        public ResultadoOperacao<bool> Executar()
        {
            try
            {
                var apiBaseUrl = Environment.GetEnvironmentVariable("MU_DLL_REST_API_ADDRESS");
                var apiPort = Environment.GetEnvironmentVariable("MU_DLL_REST_API_PORT");

                // Both values are required, and whitespace-only values count as missing, so no URI
                // is built without them.
                if (string.IsNullOrWhiteSpace(apiBaseUrl) || string.IsNullOrWhiteSpace(apiPort))
                    return enviarMensagemDeErro("Endereço ou porta da API MuDllRest não configurados.");

                // Garante prefixo http:// caso não esteja presente na URL
                if (!apiBaseUrl.ToLower().StartsWith("http"))
                    apiBaseUrl = "http://" + apiBaseUrl;

                var validationUri = new Uri($"{apiBaseUrl}:{apiPort}/WeatherForecast");

                // This inner catch reports the target address and port but drops the exception
                // message, unlike the outer catch.
                try
                {
                    var result = new JsonHttpClient().Get<object>(validationUri, "application/json", null, null, null, null);
                    if (result == null)
                        return enviarMensagemDeErro("API MuDllRest não está respondendo.");

                    // Success needs both a 200 status and a non-null body, so a 200 with empty
                    // data falls through to the status error message.
                    if (result.StatusCode == 200 && result?.Data != null)
                        return new ResultadoOperacao<bool>()
                        {
                            Resultado = true,
                            Status = StatusOperacao.SUCESSO,
                        };

                    return enviarMensagemDeErro($"API respondeu com status {result.StatusCode}.");
                }
                catch (Exception)
                {
                    return enviarMensagemDeErro($"Erro ao tentar acessar a API MuDllRest na URL {apiBaseUrl}:{apiPort}.");
                }
            }
            catch (Exception ex)
            {
                return enviarMensagemDeErro($"Erro ao validar disponibilidade da MuDllRest: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the failure result by putting the free text into the %mensagem placeholder of the
        /// E000C message template.
        /// </summary>
        private ResultadoOperacao<bool> enviarMensagemDeErro(string mensagem)
        {
            return new ResultadoOperacao<bool>()
            {
                Resultado = false,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema()
                {
                    CodigoErro = "E000C",
                    Mensagem = new ObterMensagemErro().Executar("E000C", new Dictionary<string, string>()
                    {
                        { "%mensagem", mensagem }
                    })
                },
            };
        }
    }
}
