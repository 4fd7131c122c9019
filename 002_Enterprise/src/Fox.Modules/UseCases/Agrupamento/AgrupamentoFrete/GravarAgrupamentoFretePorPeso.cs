/*
 * Wraps the use case that records a freight grouping by weight for a branch and supplier. Each
 * call gets a new context and a new TransactionContext and returns the use case result as JSON,
 * and an exception becomes a serialized error result instead.
 */
using Newtonsoft.Json;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;
using Enterprise.DB;

namespace Enterprise.Fox.UseCases.AgrupamentoFrete
{
    public class GravarAgrupamentoFretePorPeso
    {
        public string Executar(int OidAgrupamento, int OidFilial, int OidFornecedor, decimal valor)
        {
            try
            {
                using var dbContext = new ObterDBContext().Obter();

                return new Enterprise.UseCases.AgrupamentoFrete.GravarAgrupamentoFretePorPeso()
                    .Executar(OidAgrupamento, OidFilial, OidFornecedor, valor, dbContext, new TransactionContext())
                    .Pipe(JsonConvert.SerializeObject);
            }
            catch (Exception excpt)
            {
                return ObterResultadoOperacaoParaExcecao<string>.Obter(excpt)
                    .Pipe(JsonConvert.SerializeObject);
            }
        }
    }
}
