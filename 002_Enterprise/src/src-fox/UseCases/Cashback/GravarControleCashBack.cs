/*
 * Records a cashback use from JSON input. It deserializes an UtilizarCashbackInput, runs
 * UtilizarCashback with a fresh database context and transaction context, and returns the outcome
 * serialized as JSON. Exceptions are also returned as serialized results.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Cashback;
using Enterprise.Utils;
using Newtonsoft.Json;

namespace Enterprise.Fox.UseCases.Cashback;

public class GravarControleCashBack
{
    public string Executar(string inputJson)
    {
        try
        {
            var input = JsonConvert.DeserializeObject<UtilizarCashbackInput>(inputJson);

            using var enterpriseDBContext = new ObterDBContext().Obter();
            var resultado = new UtilizarCashback()
                .Executar(input, enterpriseDBContext, new TransactionContext());

            // Resultado is 1 only on SUCESSO and 0 otherwise. Erro is filled only when the status
            // is ERRO, copying the error code and prefixing the message with a fixed text, so any
            // other status carries no error.
            return new ResultadoOperacao<int>()
                   {
                       Resultado = resultado.Status == StatusOperacao.SUCESSO ? 1 : 0,
                       Status = resultado.Status,
                       Erro = resultado.Status == StatusOperacao.ERRO
                           ? new ErroSistema()
                             {
                                 CodigoErro = resultado.Erro.CodigoErro,
                                 Mensagem =
                                     $"Não foi possível gerar o Controle de Cashback! Verifique: {resultado.Erro.Mensagem}"
                             }
                           : null,
                   }
                   .Pipe(JsonConvert.SerializeObject);
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<string>.Obter(e).Pipe(JsonConvert.SerializeObject);
        }
    }
}
