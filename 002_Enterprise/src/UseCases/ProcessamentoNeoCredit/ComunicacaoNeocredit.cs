/*
 * Posts a NeoCredit processing request as JSON to the URL in NEOCREDIT_ENVIO_PROCESSAMENTO_URL,
 * authenticated with the bearer token in NEOCREDIT_TOKEN, and wraps the reply in a
 * ResultadoOperacao. Both variables are read on each call. An unsuccessful reply yields status
 * ERRO with code E000E, and any exception becomes an error result instead of propagating.
 */
using System;
using System.Net.Http.Headers;

using Enterprise.REST.Comum;
using Enterprise.UseCases.REST;
using Enterprise.UseCases.ProcessamentoNeoCredit.Contratos;
using Enterprise.Utils; 

namespace Enterprise.UseCases.ProcessamentoNeoCredit
{
    public class ComunicacaoNeocredit : IComunicacaoNeocredit<EnvioNeocreditInput, EnvioProcessamentoNeocreditOutput>
    {
        //Para Api do NeoCredit não e necessário fazer comunicação entre DB e MODELOS, porque a Comunicação com a Api é feita via Json.
        public ResultadoOperacao<EnvioProcessamentoNeocreditOutput> EnviarProcessamento(EnvioNeocreditInput dados)
        {
            try
            {
                // new Uri throws when the variable is unset, and the catch block turns that into
                // an error result.
                var uri = new Uri(Environment.GetEnvironmentVariable("NEOCREDIT_ENVIO_PROCESSAMENTO_URL"));

                var auth = new AuthenticationHeaderValue("Bearer", Environment.GetEnvironmentVariable("NEOCREDIT_TOKEN"));

                RestReturn<RetornoEnvioProcessamentoNeocredit> resposta = new JsonHttpClient().PostAsync<EnvioNeocreditInput, RetornoEnvioProcessamentoNeocredit>(uri, dados, "application/json", auth, 1, true);

                // The raw ReturnJson is kept in both cases, while the typed Data is passed on only
                // when Success is true. The error message combines the status code and the
                // message, for example "StatusCode: 500 - Mensagem: ...".
                var resultadoOperacao = new ResultadoOperacao<EnvioProcessamentoNeocreditOutput>
                {
                    Resultado = new EnvioProcessamentoNeocreditOutput
                    {
                        Retorno = resposta.Success ? resposta.Data : null,
                        JsonRetorno = resposta.ReturnJson
                    },
                    Status = resposta.Success ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
                    Erro = resposta.Success ? null : new ErroSistema
                    {
                        CodigoErro = CoreConstants.CodigoErro.E000E.ToString(),
                        Mensagem = $"StatusCode: {resposta.StatusCode} - Mensagem: {resposta.Message}"
                    }
                };

                return resultadoOperacao;
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<EnvioProcessamentoNeocreditOutput>.Obter(e);
            }
        }        
    }
}
