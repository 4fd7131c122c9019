/*
 * Deletes every attachment of one entity on behalf of a user, using a disposable database context
 * and a new TransactionContext. The use case result is returned serialized to JSON.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Anexo;
using ExcluirTodosAnexosFunc = Enterprise.UseCases.Anexo.ExcluirTodosAnexos;
using Enterprise.Utils;
using Newtonsoft.Json;

namespace Enterprise.Fox.UseCases.Anexo;

public class ExcluirTodosAnexos
{
    public string Executar(int entidadeOid, int usuarioOid)
    {
        try
        {
            using var context = new ObterDBContext().Obter();
            var casoDeUso = new ExcluirTodosAnexosFunc();
            var resultado = casoDeUso.Executar(entidadeOid, usuarioOid, context, new TransactionContext());
            var resultadoFox = resultado.Pipe(JsonConvert.SerializeObject);
            return resultadoFox;
        }
        catch (Exception ex)
        {
            // An exception anywhere in the try block is returned as a serialized bool-typed error
            // result and is not rethrown.
            var resultado =
                ObterResultadoOperacaoParaExcecao<bool>.Obter(ex).Pipe(JsonConvert.SerializeObject);
            return resultado;
        }
    }
}
