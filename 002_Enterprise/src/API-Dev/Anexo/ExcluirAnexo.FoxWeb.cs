/*
 * Deletes one attachment by oid on behalf of a user and returns the use case result as JSON. It
 * opens a disposable database context and a new TransactionContext for the call.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Anexo;
using Enterprise.Utils;
using Newtonsoft.Json;
using ExcluirAnexoFunc = Enterprise.UseCases.Anexo.ExcluirAnexo;

namespace Enterprise.Fox.UseCases.Anexo;

public class ExcluirAnexo
{
    public string Executar(int oid, int usuarioOid)
    {
        try
        {
            using var context = new ObterDBContext().Obter();
            var casoDeUso = new ExcluirAnexoFunc();
            var resultado = casoDeUso.Executar(oid, usuarioOid, context, new TransactionContext());
            var resultadoFox = resultado.Pipe(JsonConvert.SerializeObject);
            return resultadoFox;
        }
        catch (Exception ex)
        {
            // The exception result uses bool as its type argument, unlike the string used by the
            // promotion bridges.
            var resultado =
                ObterResultadoOperacaoParaExcecao<bool>.Obter(ex).Pipe(JsonConvert.SerializeObject);
            return resultado;
        }
    }
}
