/*
 * Records promotion lot adjustments sent from a Fox caller. The Fox array becomes a list of
 * GravarLotePromocaoInput, and the use case runs it with a fresh database context and a new
 * TransactionContext. Its result is then serialized to JSON.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.AjustaEst;
using Enterprise.Utils;
using Newtonsoft.Json;
using GravarAjusteLotePromocaoFunc = Enterprise.UseCases.AjustaEst.GravarAjusteLotePromocao;

namespace Enterprise.Fox.UseCases.AjustaEst;

public class GravarAjusteLotePromocao
{
    public string Executar(ref object vetorFoxInput)
    {
        try
        {
            using var context = new ObterDBContext().Obter();
            var foxWeb = new GravarAjusteLotePromocaoFunc();
            var entrada = ConverterArrayLista(vetorFoxInput);
            var resultado = foxWeb.Executar(entrada, context, new TransactionContext());
            var resultadoFox = resultado.Pipe(JsonConvert.SerializeObject);
            return resultadoFox;
        }
        catch (Exception ex)
        {
            // An exception from any step in the try block, including the array conversion, becomes
            // a serialized operation result and is not rethrown to the Fox caller.
            var resultado =
                ObterResultadoOperacaoParaExcecao<string>.Obter(ex).Pipe(JsonConvert.SerializeObject);
            return resultado;
        }
    }

    private static List<GravarLotePromocaoInput> ConverterArrayLista(
        object vetorFox)
    {
        // Six property names, LoteInterno among them, are handed to CursorFox to build each input
        // from the Fox array.
        var retorno = CursorFox.ConverterArrayFoxParaLista<GravarLotePromocaoInput>(
            vetorFox, new[] { "Oid", "OidPromocao", "CodigoProduto", "LoteInterno",
                "QuantidadeReservada", "QuantidadeVendida" })
            .ToList();

        return retorno;
    }
}
