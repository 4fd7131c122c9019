/*
 * Wraps the core AtualizarCampoEntidadeOid use case for callers that pass two integer ids: it
 * opens a database context, runs the update with a fresh TransactionContext and returns the
 * outcome as a JSON string.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.DB.TransactionContext;

using Enterprise.UseCases.Anexo;

namespace Enterprise.Fox.UseCases.Anexo
{
    public class AtualizarCampoEntidadeOid
    {
        public string Executar(int entidadeOidAtual, int entidadeOidNovo)
        { 
            try
            {
                using (var context = new ObterDBContext().Obter())
                {
                    var caso = new Enterprise.UseCases.Anexo.AtualizarCampoEntidadeOid();

                    var transactionContext = new TransactionContext();

                    return caso.Executar(entidadeOidAtual, entidadeOidNovo, context, transactionContext).Pipe(Newtonsoft.Json.JsonConvert.SerializeObject);
                }
            }
            catch (Exception ex)
            {
                // The exception result is typed as bool, the same result type the success path
                // serializes, so callers still receive JSON.
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex).Pipe(Newtonsoft.Json.JsonConvert.SerializeObject);
            }

        }
    }
}
