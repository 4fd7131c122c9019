/*
 * Deserializes a JSON request into AnexarDocumentoInput, runs the core AnexarDocumento use case
 * with a new database context and a new TransactionContext, and returns its result serialized back
 * to JSON; any exception becomes a serialized result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.DB.TransactionContext;

using Enterprise.UseCases.Anexo;

namespace Enterprise.Fox.UseCases.Anexo
{
    public class AnexarDocumento
    {
        public string Executar(string inputJson)
        {
            try
            {

                var input = Newtonsoft.Json.JsonConvert.DeserializeObject<AnexarDocumentoInput>(inputJson);

                using (var context = new ObterDBContext().Obter())
                {
                    var caso = new Enterprise.UseCases.Anexo.AnexarDocumento();

                    var transactionContext = new TransactionContext();

                    // Serialization runs inside the using block, so it finishes before the context
                    // is disposed.
                    return caso.Executar(input, context, transactionContext).Pipe(Newtonsoft.Json.JsonConvert.SerializeObject);
                }
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<AnexarDocumentoOutput>.Obter(ex).Pipe(Newtonsoft.Json.JsonConvert.SerializeObject);
            }

        }
    }
}
