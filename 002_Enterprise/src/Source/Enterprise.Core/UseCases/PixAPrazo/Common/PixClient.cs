/*
 * Calls an HTTP Pix API for charges with a due date (cobv): it reads, creates (PUT) and patches a
 * charge identified by txId. One of the two setup methods must run first; they fill the
 * credentials, URLs and the shared HttpClient that every later request uses. Each public operation
 * calls _Autenticar for a new client-credentials token, builds headers with _CriarRequestBase,
 * sends synchronously and turns the HTTP status into a ResultadoOperacao. Request bodies are
 * written by SerializarStringFormatoPix, whose naming policy leaves Pascal and camel names
 * camel-cased and lower-cases names that contain underscores.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Newtonsoft.Json;
using Enterprise.UseCases.PixAPrazo.Contratos.Api;
using System.Security.Authentication;
using Enterprise.Utils;

namespace Enterprise.UseCases.PixAPrazo.Common
{
    /// <summary>
    /// Holds mutable state set by _Configurar or _ConfigurarSandbox; calling either again replaces
    /// the HttpClient and credentials for every later call.
    /// </summary>
    public class PixClient : IPixClient
    {
        private string _clientId;
        private string _clientSecret;
        private string _urlIntegracao;
        private string _urlAutenticacao;
        private HttpClient _httpClient;
        /// <summary>
        /// Set to true only at the end of a setup method, so a setup that throws while building the
        /// certificate leaves the client unusable.
        /// </summary>
        private bool _configurado = false;
        /// <summary>
        /// When true, GarantirConfiguracao skips all of its checks.
        /// </summary>
        private bool _ambienteDesenvolvimento;

        /// <summary>
        /// Configura o cliente recebendo o certificado e a chave como conteúdo PEM em string.
        /// </summary>
        public void _Configurar(string clientId, string clientSecret, string conteudoCert, string conteudoKey, string urlAutenticacao, string urlIntegracao)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _urlIntegracao = urlIntegracao;
            _urlAutenticacao = urlAutenticacao;
            
            _ambienteDesenvolvimento = false;

            // When Env._ returns "S" for this key, no client certificate is built and the PEM
            // arguments are ignored entirely.
            bool ambienteTeste = Env._("AMBIENTE_TESTE_INTEGRACAO_PIX_PRAZO") == "S";

            X509Certificate2 cert = null;

            if (!ambienteTeste)
            {
                cert = _BuildPfxFromPem(conteudoCert, conteudoKey);
            }

            var handler = _CriarHttpClientHandler(cert, ambienteTeste);

            // The 60-second timeout applies to both the token request and the API request of each
            // operation, each counted separately.
            _httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(60)
            };

            _configurado = true;
        }


        /// <summary>
        /// With ambienteTeste false the caller must pass a non-null certificate, because it is
        /// added to ClientCertificates without a check; TLS is then limited to 1.2 and 1.3, while
        /// test mode keeps the handler's default protocols.
        /// </summary>
        internal static HttpClientHandler _CriarHttpClientHandler(X509Certificate2 cert, bool ambienteTeste)
        {
            var handler = new HttpClientHandler()
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                AutomaticDecompression = System.Net.DecompressionMethods.All
            };

            if(!ambienteTeste)
            {
                handler.ClientCertificates.Add(cert);
                handler.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;

            }

            return handler;
        }

        /// <summary>
        /// Throws ArgumentException on null, empty or whitespace-only PEM text; surrounding
        /// whitespace is trimmed before parsing, so trailing line breaks are accepted.
        /// </summary>
        private X509Certificate2 _BuildPfxFromPem(string certPem, string keyPem)
        {
            if (string.IsNullOrWhiteSpace(certPem))
                throw new ArgumentException("Conteúdo do certificado (certPem) vazio.");

            if (string.IsNullOrWhiteSpace(keyPem))
                throw new ArgumentException("Conteúdo da chave (keyPem) vazio.");

            certPem = certPem.Trim();
            keyPem = keyPem.Trim();

            var cert = X509Certificate2.CreateFromPem(certPem.AsSpan(), keyPem.AsSpan());

            // The export and reload produce a certificate whose private key comes from PKCS#12
            // bytes rather than from PEM; the null password matches the export, which used none.
            var pfxBytes = cert.Export(X509ContentType.Pfx);
            var certFinal = new X509Certificate2(pfxBytes, (string)null,X509KeyStorageFlags.Exportable);

            return certFinal;
        }

        
        /// <summary>
        /// Unlike _Configurar, this sets no client certificate and no timeout, so the HttpClient
        /// default timeout of 100 seconds applies.
        /// </summary>
        public void _ConfigurarSandbox(
            string clientId,
            string clientSecret,
            string urlAutenticacao,
            string urlIntegracao
        )
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _urlIntegracao = urlIntegracao;
            _urlAutenticacao = urlAutenticacao;
            _ambienteDesenvolvimento = true;
            HttpClientHandler handler = new HttpClientHandler()
            {
                AutomaticDecompression = System.Net.DecompressionMethods.All
            };

            _httpClient = new HttpClient(handler);

            
            _configurado = true;
        }

        /// <summary>
        /// Outside sandbox mode, throws unless setup finished and every credential, URL and the
        /// HttpClient are non-null.
        /// </summary>
        private void GarantirConfiguracao()
        {
            if (!_ambienteDesenvolvimento)
            {
                if (!_configurado
                    || _httpClient == null
                    || _clientId == null
                    || _clientSecret == null
                    || _urlIntegracao == null
                    || _urlAutenticacao == null)
                {
                    throw new InvalidOperationException("PixClient não configurado. Chame _Configurar() antes de usar.");
                }
            }
        }

        /// <summary>
        /// Runs an OAuth-style client_credentials form post on every call; no token is cached
        /// between operations.
        /// </summary>
        private ResultadoOperacao<string> _Autenticar()
        {
            GarantirConfiguracao();

            var request = new HttpRequestMessage(HttpMethod.Post, _urlAutenticacao);

            var content = new Dictionary<string,string>(){
                {"grant_type", "client_credentials"},
                {"client_id",_clientId},
                {"client_secret", _clientSecret}
            };

            request.Content = new FormUrlEncodedContent(content);
            request.Headers.Add("User-Agent", ".NET HttpClient");
            request.Headers.Add("Accept", "*/*" );
            request.Headers.Add("Cache-Control", "no-cache" );
            request.Headers.Add("Connection", "keep-alive" );
            request.Headers.Add("Accept-Encoding", "gzip, deflate, br" );
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            // Send blocks the calling thread, and the body is read with .Result, so this method is
            // fully synchronous.
            HttpResponseMessage response = _httpClient.Send(request);
            var jsonData = response.Content.ReadAsStringAsync().Result;

            // On a non-success status the raw response body becomes the error message and the
            // numeric status, for example "401", becomes CodigoErro.
            if (!response.IsSuccessStatusCode)
            {
                return new ResultadoOperacao<string>()
                {
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = ((int)response.StatusCode).ToString(),
                        Mensagem = jsonData,
                    }
                };
            }

            // The body is read through dynamic access, so no model class describes the token
            // response; only access_token is taken from it.
            dynamic dynObj = JsonConvert.DeserializeObject(jsonData);

            // Extrai o token de acesso
            string token = dynObj.access_token;

            return new ResultadoOperacao<string>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = token
            };
        }

        /// <summary>
        /// Every API request carries the client id in an API-key header and the token as a Bearer
        /// value.
        /// </summary>
        private HttpRequestMessage _CriarRequestBase(HttpMethod metodo, string url, string token)
        {
            var request = new HttpRequestMessage(metodo, url);
            request.Headers.Add("User-Agent", ".NET HttpClient");
            request.Headers.Add("Accept", "*/*" );
            request.Headers.Add("Cache-Control", "no-cache" );
            request.Headers.Add("Connection", "keep-alive" );
            request.Headers.Add("Accept-Encoding", "gzip, deflate, br" );
            request.Headers.Add("x-itau-apikey", _clientId);

            // In test mode the same token is also sent in x-sandbox-token, in addition to
            // Authorization below.
            if(Env._("AMBIENTE_TESTE_INTEGRACAO_PIX_PRAZO") == "S"){
                request.Headers.Add("x-sandbox-token", token);
            }

            request.Headers.Add("Authorization", "Bearer " + token);
            return request;
        }

        /// <summary>
        /// Sends GET {urlIntegracao}/cobv/{txId}; an authentication failure returns early through
        /// Falha with the error from _Autenticar.
        /// </summary>
        public ResultadoOperacao<PixApiCobrancaComVencimentoResponse> ConsultarCobrancaQrCodeComVencimento(string txId)
        {
            GarantirConfiguracao();

            var authResult = _Autenticar();

            if (authResult.Status == StatusOperacao.ERRO)
            {
                return ResultadoOperacao<PixApiCobrancaComVencimentoResponse>.Falha(authResult.Erro);
            }

            string token = authResult.Resultado;
            // txId is appended as given, so a value with "/" or "?" changes the path.
            string url = _urlIntegracao + "/cobv/" + txId;

            HttpRequestMessage request = _CriarRequestBase(HttpMethod.Get, url, token);
            HttpResponseMessage response = _httpClient.Send(request);

            // ---- PARSEIA A RESPOSTA AQUI ----
            var pixResponse = new PixApiResponseParser<PixApiCobrancaComVencimentoResponse>()
                .ParseResponse(response);

            // The parser always runs first, but success is decided only by the HTTP status; its
            // Dados are returned only on success, and RawJson is returned as the message on
            // failure.
            bool sucesso = response.IsSuccessStatusCode;

            return new ResultadoOperacao<PixApiCobrancaComVencimentoResponse>
            {
                Status = sucesso ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
                Erro = sucesso ? null : new ErroSistema
                {
                    CodigoErro = ((int)response.StatusCode).ToString(),
                    Mensagem = pixResponse.RawJson
                },
                Resultado = sucesso ? pixResponse.Dados : null
            };
        }


        /// <summary>
        /// Sends PUT {urlIntegracao}/cobv/{txId} with the request serialized through
        /// SerializarStringFormatoPix; a null request sends the body "{}".
        /// </summary>
        public ResultadoOperacao<PixApiCobrancaComVencimentoResponse> CriarCobrancaQrCodeComVencimento(string txId, PixApiCobrancaComVencimentoRequest cobrancaComVencimento)
        {
            GarantirConfiguracao();

            var authResult = _Autenticar();

            if (authResult.Status == StatusOperacao.ERRO)
            {
                return ResultadoOperacao<PixApiCobrancaComVencimentoResponse>.Falha(authResult.Erro);
            }

            string token = authResult.Resultado;
            string url = _urlIntegracao + "/cobv/" + txId;
            string body = (new SerializarStringFormatoPix()).Executar(cobrancaComVencimento);
            HttpRequestMessage request = _CriarRequestBase(HttpMethod.Put, url, token);
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            HttpResponseMessage response = _httpClient.Send(request);

            // ---- PARSEIA A RESPOSTA AQUI ----
            var pixResponse = new PixApiResponseParser<PixApiCobrancaComVencimentoResponse>()
                .ParseResponse(response);

            bool sucesso = response.IsSuccessStatusCode;

            return new ResultadoOperacao<PixApiCobrancaComVencimentoResponse>
            {
                Status = sucesso ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
                Erro = sucesso ? null : new ErroSistema
                {
                    CodigoErro = ((int)response.StatusCode).ToString(),
                    Mensagem = pixResponse.RawJson
                },
                Resultado = sucesso ? pixResponse.Dados : null
            };
        }


        /// <summary>
        /// Sends PATCH to the same /cobv/{txId} path; the body type is the cancel request, and the
        /// response is parsed as a full charge.
        /// </summary>
        public ResultadoOperacao<PixApiCobrancaComVencimentoResponse> AlterarCobrancaQrCodeComVencimento(string txId, PixApiCancelarCobrancaComVencimentoRequest cobrancaComVencimento)
        {
            GarantirConfiguracao();

            var authResult = _Autenticar();

            if (authResult.Status == StatusOperacao.ERRO)
            {
                return ResultadoOperacao<PixApiCobrancaComVencimentoResponse>.Falha(authResult.Erro);
            }

            string token = authResult.Resultado;
            string url = _urlIntegracao + "/cobv/" + txId;
            string body = (new SerializarStringFormatoPix()).Executar(cobrancaComVencimento);
            // HttpMethod has no static Patch member on every target framework, so the verb is
            // built from its name.
            HttpRequestMessage request = _CriarRequestBase(new HttpMethod("PATCH"), url, token);
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");

            HttpResponseMessage response = _httpClient.Send(request);

            // ---- PARSEIA A RESPOSTA AQUI ----
            var pixResponse = new PixApiResponseParser<PixApiCobrancaComVencimentoResponse>()
                .ParseResponse(response);

            bool sucesso = response.IsSuccessStatusCode;

            return new ResultadoOperacao<PixApiCobrancaComVencimentoResponse>
            {
                Status = sucesso ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
                Erro = sucesso ? null : new ErroSistema
                {
                    CodigoErro = ((int)response.StatusCode).ToString(),
                    Mensagem = pixResponse.RawJson
                },
                Resultado = sucesso ? pixResponse.Dados : null
            };
        }

    }

    /// <summary>
    /// For example "ValorOriginal" becomes "valorOriginal", while "Data_Vencimento" becomes
    /// "data_vencimento"; names with no underscore keep every character after the first unchanged.
    /// </summary>
    public class LowerCaseUnderscoreNamingPolicy : JsonNamingPolicy
    {
        public override string ConvertName(string name)
        {
            // Null, empty or whitespace-only names are returned unchanged, which also keeps the
            // name[0] below from throwing on an empty string.
            if (string.IsNullOrWhiteSpace(name))
                return name;

            // Se a propriedade já está em lower_snake_case, retornamos como está
            if (name.Contains("_"))
                return name.ToLowerInvariant();

            // Caso contrário (camelCase ou PascalCase), devolvemos apenas lower-case
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }

    /// <summary>
    /// Builds compact JSON for Pix request bodies, using the naming policy above and leaving out
    /// properties whose value is null.
    /// </summary>
    public class SerializarStringFormatoPix
    {
        private readonly JsonSerializerOptions _options;

        public SerializarStringFormatoPix()
        {
            _options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = new LowerCaseUnderscoreNamingPolicy(),
                WriteIndented = false,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };
        }

        /// <summary>
        /// Passing the value as object makes System.Text.Json serialize its runtime type, so the
        /// properties of derived request classes are written too.
        /// </summary>
        public string Executar(object obj)
        {
            // A null request becomes an empty JSON object instead of the literal null.
            if (obj == null)
                return "{}";

            return System.Text.Json.JsonSerializer.Serialize(obj, _options);
        }
    }
}
