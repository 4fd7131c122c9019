/*
 * Checks whether a cashback use given as JSON passes the validation step of UtilizarCashback; only
 * that step is run here. It returns 1 with SUCESSO when the data is valid and 0 with ERRO
 * otherwise, serialized as JSON.
 */
using Enterprise.DB;
using Enterprise.UseCases.Cashback;
using Enterprise.Utils;
using Newtonsoft.Json;

namespace Enterprise.Fox.UseCases.Cashback;

public class VerificarValidacoes
{
    public string Executar(string inputJson)
    {
        try
        {
            var input = JsonConvert.DeserializeObject<UtilizarCashbackInput>(inputJson);

            using var enterpriseDBContext = new ObterDBContext().Obter();
            var resultado = new UtilizarCashback()._ExecutarValidacoes(input, enterpriseDBContext);
            // A failed validation is reported under the fixed error code E000A, with the
            // validator's message appended to the same prefix that GravarControleCashBack uses.
            return resultado.DadosValidos
                   ? new ResultadoOperacao<int>()
                     {
                         Resultado = 1,
                         Status = StatusOperacao.SUCESSO
                     }.Pipe(JsonConvert.SerializeObject)
                   : new ResultadoOperacao<int>
                     {
                         Resultado = 0,
                         Status = StatusOperacao.ERRO,
                         Erro = new()
                                {
                                    CodigoErro = "E000A",
                                    Mensagem = $"Não foi possível gerar o Controle de Cashback! Verifique: {resultado.Mensagem}"
                                }
                     }.Pipe(JsonConvert.SerializeObject);
        }
        catch (Exception e)
        {
            // Exceptions, including a JsonReaderException from malformed input, are serialized as
            // exception results rather than thrown.
            return ObterResultadoOperacaoParaExcecao<string>.Obter(e).Pipe(JsonConvert.SerializeObject);
        }
    }
}
