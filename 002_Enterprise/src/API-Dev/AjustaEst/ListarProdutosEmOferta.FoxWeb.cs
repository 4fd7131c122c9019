/*
 * Lists promotion products for a Fox caller, following the same path as the lot listing. It builds
 * parameters from the product string and runs the use case on a disposable database context. Then
 * _AjustarNomesCamposFox copies each product into ProdutosEmOfertaFoxOutPutItem under Registros
 * before serializing.
 */
using Enterprise.DB;
using Enterprise.UseCases.AjustaEst;
using Enterprise.UseCases.AjustaEst.Contratos;
using Enterprise.Utils;
using Newtonsoft.Json;
using ListarProdutosEmOfertaFunc = Enterprise.UseCases.AjustaEst.ListarProdutosEmOferta;

namespace Enterprise.Fox.UseCases.AjustaEst;

public class ListarProdutosEmOferta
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
            var foxWeb = new ListarProdutosEmOfertaFunc();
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

    private string _AjustarNomesCamposFox(ResultadoOperacao<ProdutosEmOfertaOutPut> casoDeUso)
    {
        // Only a SUCESSO result is reshaped. Anything else is serialized as received.
        if (casoDeUso.Status != StatusOperacao.SUCESSO)
            return JsonConvert.SerializeObject(casoDeUso);

        var listaOfertas = new List<ProdutosEmOfertaFoxOutPutItem>();
        foreach(var oferta in casoDeUso.Resultado.ProdutosOferta)
        {
            // These are the same fields as the lot listing, except LoteInterno.
            var output = new ProdutosEmOfertaFoxOutPutItem
            {
                Oid = oferta.Oid,
                OidPromocao = oferta.OidPromocao,
                NomePromocao = oferta.NomePromocao,
                CodigoProduto = oferta.CodigoProduto,
                QuantidadeReservadaArmazenada = oferta.QuantidadeReservadaArmazenada,
                QuantidadeReservadaApurada = oferta.QuantidadeReservadaApurada,
                QuantidadeVendidaArmazenada = oferta.QuantidadeVendidaArmazenada,
                QuantidadeVendidaApurada = oferta.QuantidadeVendidaApurada
            };
            listaOfertas.Add(output);
        }

        // Erro is cleared and Status set to SUCESSO on the rebuilt result. For example, three
        // products yield three Registros entries in input order.
        var resultado = new ResultadoOperacao<ProdutosEmOfertaFoxOutPut>
        {
            Resultado = new ProdutosEmOfertaFoxOutPut { Registros = listaOfertas },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };

        return JsonConvert.SerializeObject(resultado);
    }
}
