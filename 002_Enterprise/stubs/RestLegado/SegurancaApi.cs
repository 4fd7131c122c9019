// SUBSTITUTO (stand-in): cliente mínimo do produto externo "REST legado" (Enterprise.RestLegado), que não
// está neste repositório. Só tem o que o código chama: RestLegadoUrl.Host() e SegurancaApi.Autenticar /
// SegurancaApi.ObterUsuarioPorToken (usados com AUTENTICACAO_USUARIO=REST_LEGADO e pela PesquisaProduto).
// O endereço vem da variável REST_LEGADO_URL (ex.: http://127.0.0.1:5001). As rotas de segurança do
// produto original não são conhecidas; aqui se supõe POST {host}/api/seguranca/autenticar e
// GET {host}/api/seguranca/obterUsuarioPorToken?token=..., respondendo JSON com os campos abaixo.
// Sem o serviço, as chamadas devolvem ResultadoOperacao com erro (nada é simulado).
using System.Net.Http;
using System.Text;
using Enterprise.Utils;
using Newtonsoft.Json;

namespace Enterprise.RestLegado
{
    public static class RestLegadoUrl
    {
        public static string Host()
        {
            var url = Env._("REST_LEGADO_URL");
            if (string.IsNullOrWhiteSpace(url))
                throw new Exception("A variável de ambiente 'REST_LEGADO_URL' (endereço do REST legado) não foi informada.");

            return url.TrimEnd('/');
        }
    }

    public class SegurancaApi
    {
        private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(30) };

        public record AutenticarInput
        {
            public string Usuario { get; set; }
            public string Senha { get; set; }
            public int OidAplicativo { get; set; }
            public string Sistema { get; set; }
            public string DadosLicenciamento { get; set; }
        }

        public record AutenticarOutput
        {
            public string Token { get; set; }
        }

        public record ObterUsuarioPorTokenInput
        {
            public string Token { get; set; }
        }

        public record ObterUsuarioPorTokenOutput
        {
            public int? Codigo { get; set; }
            public string Nome { get; set; }
        }

        public ResultadoOperacao<AutenticarOutput> Autenticar(AutenticarInput input)
        {
            var resultado = _Enviar<AutenticarOutput>(() =>
                new HttpRequestMessage(HttpMethod.Post, $"{RestLegadoUrl.Host()}/api/seguranca/autenticar")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(input), Encoding.UTF8, "application/json")
                });

            // Os chamadores leem Resultado.Token mesmo quando há erro
            resultado.Resultado ??= new AutenticarOutput();
            return resultado;
        }

        public ResultadoOperacao<ObterUsuarioPorTokenOutput> ObterUsuarioPorToken(ObterUsuarioPorTokenInput input)
        {
            return _Enviar<ObterUsuarioPorTokenOutput>(() =>
                new HttpRequestMessage(HttpMethod.Get, $"{RestLegadoUrl.Host()}/api/seguranca/obterUsuarioPorToken?token={Uri.EscapeDataString(input?.Token ?? "")}"));
        }

        private static ResultadoOperacao<T> _Enviar<T>(Func<HttpRequestMessage> criarRequisicao)
        {
            try
            {
                using var requisicao = criarRequisicao();
                using var resposta = _http.Send(requisicao);
                var corpo = new StreamReader(resposta.Content.ReadAsStream()).ReadToEnd();

                if (!resposta.IsSuccessStatusCode)
                    return ResultadoOperacao<T>.Falha(new ErroSistema { CodigoErro = "E0000", Mensagem = $"REST legado respondeu {(int)resposta.StatusCode}: {corpo}" });

                return ResultadoOperacao<T>.Sucesso(JsonConvert.DeserializeObject<T>(corpo));
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<T>.Falha(new ErroSistema { CodigoErro = "E0000", Mensagem = $"Falha ao acessar o REST legado: {ex.Message}" });
            }
        }
    }
}
