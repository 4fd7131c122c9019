/*
 * Lists promotion lots for a Fox caller and reshapes the use case's answer into Fox-facing
 * records. Executar builds the list parameters from the product string and runs the use case on a
 * disposable database context. It then hands the result to _AjustarNomesCamposFox, which copies
 * each lot into a Registros list and serializes it. Failures, whether reported by the use case
 * status or thrown as exceptions, come back as serialized operation results.
 */
using Enterprise.DB;
using Enterprise.UseCases.AjustaEst;
using Enterprise.UseCases.AjustaEst.Contratos;
using Enterprise.Utils;
using Newtonsoft.Json;
using ListarLotesProdutosEmOfertaFunc = Enterprise.UseCases.AjustaEst.ListarLotesProdutosEmOferta;

namespace Enterprise.Fox.UseCases.AjustaEst;

public class ListarLotesProdutosEmOferta
{
    public string Executar(string tcListaProdutos)
    {
        try
        {
            using var context = new ObterDBContext().Obter();
            var parametrosEntrada = new ParametrosListarOfertaInput
            {
                ListaProdutos = tcListaProdutos,
                ListarTodosProdutos = tcListaProdutos.Length <= 0
            };
            var foxWeb = new ListarLotesProdutosEmOfertaFunc();
            var resultado = foxWeb.Executar(parametrosEntrada, context);

            return _AjustarNomesCamposFox(resultado);
        }
        catch (Exception ex)
        {
            var resultado =
                ObterResultadoOperacaoParaExcecao<string>.Obter(ex).Pipe(JsonConvert.SerializeObject);
            return resultado;
        }
    }

    /// <summary>
    /// This runs inside Executar's try block, so an exception thrown here is also returned as a
    /// serialized error.
    /// </summary>
    private string _AjustarNomesCamposFox(ResultadoOperacao<LotesProdutosEmOfertaOutPut> casoDeUso)
    {
        // A non-success result is serialized unchanged and keeps its own Status and Erro.
        if (casoDeUso.Status != StatusOperacao.SUCESSO)
            return JsonConvert.SerializeObject(casoDeUso);

        var listaOfertas = new List<LotesProdutosEmOfertaFoxOutPutItem>();
        foreach (var oferta in casoDeUso.Resultado.LotesProdutosOferta)
        {
            var output = new LotesProdutosEmOfertaFoxOutPutItem
            {
                Oid = oferta.Oid,
                OidPromocao = oferta.OidPromocao,
                NomePromocao = oferta.NomePromocao,
                CodigoProduto = oferta.CodigoProduto,
                LoteInterno = oferta.LoteInterno,
                QuantidadeReservadaArmazenada = oferta.QuantidadeReservadaArmazenada,
                QuantidadeReservadaApurada = oferta.QuantidadeReservadaApurada,
                QuantidadeVendidaArmazenada = oferta.QuantidadeVendidaArmazenada,
                QuantidadeVendidaApurada = oferta.QuantidadeVendidaApurada
            };
            listaOfertas.Add(output);
        }

        // For example, two lots from the use case give a Registros list with two items in the same
        // order. Zero lots give an empty Registros with Status SUCESSO and Erro null.
        var resultado = new ResultadoOperacao<LotesProdutosEmOfertaFoxOutPut>
        {
            Resultado = new LotesProdutosEmOfertaFoxOutPut { Registros = listaOfertas },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };

        return JsonConvert.SerializeObject(resultado);
    }
}

/// <summary>
/// Wrapper whose Registros list carries the copied lot rows to the Fox side.
/// </summary>
public record LotesProdutosEmOfertaFoxOutPut
{
    public List<LotesProdutosEmOfertaFoxOutPutItem> Registros { get; set; }
}

/// <summary>
/// One lot row holding the same nine values read from the use case item, with nothing computed.
/// </summary>
public record LotesProdutosEmOfertaFoxOutPutItem
{
    public int Oid { get; set; }
    public int OidPromocao { get; set; }
    public string NomePromocao { get; set; }
    public string CodigoProduto { get; set; }
    public string LoteInterno { get; set; }
    public decimal QuantidadeReservadaArmazenada { get; set; }
    public decimal QuantidadeReservadaApurada { get; set; }
    public decimal QuantidadeVendidaArmazenada { get; set; }
    public decimal QuantidadeVendidaApurada { get; set; }
}
