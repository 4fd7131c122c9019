/*
 * Passes a product code, branch and sales area to the use case that produces a product search
 * link, and wraps its outcome in a ResultadoOperacaoFox for the Fox caller. Any exception becomes
 * the result built by ObterResultadoExcecao.
 */
using Enterprise.DB;
using Enterprise.UseCases.Produto;

namespace Enterprise.Fox.UseCases.Produto
{
    public class PesquisaProdutoGerarLink
    {
        public ResultadoOperacaoFox Executar(string codigoProduto, string filial, string areaVenda)
        {
            try
            {
                using (var dbContext = new ObterDBContext().Obter())
                {
                    var caso = new Enterprise.UseCases.Produto.PesquisaProdutoGerarLink();
                    var param = new PesquisaProdutoGerarLinkInput { CodigoProduto = codigoProduto, Filial = filial, AreaVenda = areaVenda };
                    var resultado = caso.Executar(param, dbContext);
                    // Status and Erro are always copied, but Resultado carries the use case's
                    // value only on SUCESSO; otherwise it is an empty string.
                    return new ResultadoOperacaoFox
                    {
                        Status = resultado.Status,
                        Erro = resultado.Erro,
                        Resultado = resultado.Status == StatusOperacao.SUCESSO ? resultado.Resultado : string.Empty
                    };
                }
            }
            catch (Exception ex)
            {
                return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
        }
    }
}
