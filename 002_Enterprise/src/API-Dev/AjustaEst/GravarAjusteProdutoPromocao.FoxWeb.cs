/*
 * Records promotion product adjustments sent from a Fox caller, in the same way as the lot
 * variant. The Fox array becomes GravarProdutoPromocaoInput items, and the use case runs with a
 * fresh database context and a new TransactionContext. The result comes back as JSON.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.AjustaEst;
using Enterprise.Utils;
using Newtonsoft.Json;
using GravarAjusteProdutoPromocaoFunc = Enterprise.UseCases.AjustaEst.GravarAjusteProdutoPromocao;

namespace Enterprise.Fox.UseCases.AjustaEst;

public class GravarAjusteProdutoPromocao
{
    public string Executar(ref object vetorFoxInput)
    {
        try
        {
            using var context = new ObterDBContext().Obter();
            var foxWeb = new GravarAjusteProdutoPromocaoFunc();
            var entrada = ConverterArrayLista(vetorFoxInput);
            var resultado = foxWeb.Executar(entrada, context, new TransactionContext());
            var resultadoFox = resultado.Pipe(JsonConvert.SerializeObject);
            return resultadoFox;
        }
        catch (Exception ex)
        {
            // An exception from any step in the try block, conversion included, comes back as a
            // serialized operation result and is not thrown to the caller.
            var resultado =
                ObterResultadoOperacaoParaExcecao<string>.Obter(ex).Pipe(JsonConvert.SerializeObject);
            return resultado;
        }
    }

    private static List<GravarProdutoPromocaoInput> ConverterArrayLista(
        object vetorFox)
    {
        // These are the same names as the lot variant, minus LoteInterno.
        var retorno = CursorFox.ConverterArrayFoxParaLista<GravarProdutoPromocaoInput>(
            vetorFox, new[] { "Oid", "OidPromocao", "CodigoProduto", "QuantidadeReservada",
                "QuantidadeVendida" })
            .ToList();

        return retorno;
    }
}
