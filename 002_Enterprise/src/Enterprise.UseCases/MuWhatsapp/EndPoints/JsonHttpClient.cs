using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace Enterprise.REST.Comum
{
    /// <summary>
    /// Retorno de uma chamada REST: sucesso, código HTTP, corpo bruto e o corpo desserializado.
    /// </summary>
    public class RestReturn<T>
    {
        public bool Success { get; set; }

        public int StatusCode { get; set; }

        public T Data { get; set; }

        /// <summary>
        /// Corpo da resposta como veio do servidor.
        /// </summary>
        public string ReturnJson { get; set; }

        /// <summary>
        /// Mensagem de erro (exceção ou falha HTTP); nula quando deu certo.
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// Cliente HTTP síncrono que envia e recebe JSON (MuWhatsapp Api, NeoCredit, REST legado...).
    /// </summary>
    public class JsonHttpClient
    {
        private static readonly TimeSpan _TIMEOUT_PADRAO = TimeSpan.FromMinutes(1);

        /// <summary>
        /// POST de <paramref name="payload"/> em JSON.
        /// </summary>
        /// <param name="timeoutMinutos">tempo máximo de espera da resposta, em minutos</param>
        /// <param name="ignorarMaiusculas">desserializa a resposta sem diferenciar maiúsculas nos nomes das propriedades</param>
        public RestReturn<TOut> PostAsync<TIn, TOut>(Uri uri, TIn payload, string mediaType, AuthenticationHeaderValue auth = null, int timeoutMinutos = 1, bool ignorarMaiusculas = false)
        {
            var corpo = JsonSerializer.Serialize(payload);
            return _Enviar<TOut>(HttpMethod.Post, uri, mediaType, auth, new StringContent(corpo, Encoding.UTF8, "application/json"), TimeSpan.FromMinutes(Math.Max(1, timeoutMinutos)), ignorarMaiusculas, null);
        }

        public RestReturn<T> Get<T>(Uri uri, string mediaType = "application/json", AuthenticationHeaderValue auth = null, Dictionary<string, string> cabecalhos = null, int? timeoutSegundos = null, bool? ignorarMaiusculas = null)
        {
            var timeout = timeoutSegundos.HasValue ? TimeSpan.FromSeconds(timeoutSegundos.Value) : _TIMEOUT_PADRAO;
            return _Enviar<T>(HttpMethod.Get, uri, mediaType, auth, null, timeout, ignorarMaiusculas ?? false, cabecalhos);
        }

        /// <summary>
        /// GET que devolve o corpo em bytes (imagens, arquivos). Lança exceção se a resposta não for 2xx.
        /// </summary>
        public byte[] GetBytes(Uri uri, string mediaType, AuthenticationHeaderValue auth = null)
        {
            using var http = new HttpClient { Timeout = _TIMEOUT_PADRAO };
            using var requisicao = new HttpRequestMessage(HttpMethod.Get, uri);
            if (!string.IsNullOrWhiteSpace(mediaType))
                requisicao.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
            requisicao.Headers.Authorization = auth;

            using var resposta = http.Send(requisicao);
            resposta.EnsureSuccessStatusCode();
            return resposta.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
        }

        private RestReturn<T> _Enviar<T>(HttpMethod metodo, Uri uri, string mediaType, AuthenticationHeaderValue auth, HttpContent conteudo, TimeSpan timeout, bool ignorarMaiusculas, Dictionary<string, string> cabecalhos)
        {
            var retorno = new RestReturn<T>();
            try
            {
                using var http = new HttpClient { Timeout = timeout };
                using var requisicao = new HttpRequestMessage(metodo, uri) { Content = conteudo };
                if (!string.IsNullOrWhiteSpace(mediaType))
                    requisicao.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
                requisicao.Headers.Authorization = auth;
                if (cabecalhos != null)
                    foreach (var cabecalho in cabecalhos)
                        requisicao.Headers.TryAddWithoutValidation(cabecalho.Key, cabecalho.Value);

                using var resposta = http.Send(requisicao);
                retorno.StatusCode = (int)resposta.StatusCode;
                retorno.ReturnJson = resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                retorno.Success = resposta.IsSuccessStatusCode;
                if (!retorno.Success)
                    retorno.Message = $"{retorno.StatusCode} {resposta.ReasonPhrase}";

                retorno.Data = _Desserializar<T>(retorno.ReturnJson, ignorarMaiusculas);
            }
            catch (Exception ex)
            {
                retorno.Success = false;
                retorno.Message = ex.Message;
            }
            return retorno;
        }

        private static T _Desserializar<T>(string json, bool ignorarMaiusculas)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default;
            try
            {
                return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = ignorarMaiusculas });
            }
            catch (JsonException)
            {
                // corpo que não é JSON (ex.: texto puro ou base64) lido como string
                if (typeof(T) == typeof(string))
                    return (T)(object)json;
                return default;
            }
        }
    }
}
