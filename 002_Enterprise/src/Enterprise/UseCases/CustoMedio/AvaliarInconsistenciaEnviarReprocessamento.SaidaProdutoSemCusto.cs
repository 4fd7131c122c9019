/*
 * Lists outgoing invoice items whose product has no positive average cost at the branch, for cost
 * rejections of one order in a given situation. It runs as a single query that links rejections to
 * invoice items and then to branch stock records, keeping only matches that still show the
 * missing-cost condition.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases.CustoMedio;
namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
    {
        /// <summary>
        /// The caller supplies and owns dbContext, and numeroOrdem and situacao narrow which
        /// rejections are checked.
        /// </summary>
        public List<OutputInconsistenciaItem> _AvaliarSaidaProdutoSemCusto(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, Enterprise.DB.EnterpriseDBContext dbContext)
        {
            // Rejections join invoice items on order number and item, then branch stock on branch
            // and product code. Filters keep only type "S", SaidaProdutoSemCusto, positive
            // quantity, and null or non-positive average cost; Distinct collapses duplicate item
            // rows.
            var resultSaidaProdutoSemCusto = dbContext.RejeicoesCustoOnline
                .Join(
                    dbContext.ItensNotasFiscaisSaidas,
                    a => new { NumeroOrdem = a.NumeroOrdem.Value, a.Item },
                    b => new { b.NumeroOrdem, b.Item },
                    (a, b) => new
                    {
                        RejeicaoCustoOnline = a,
                        ItemNotaFiscalSaida = b
                    }
                ).Join(
                    dbContext.ItensFiliaisEstoque,
                    a => new { a.ItemNotaFiscalSaida.CodigoFilial, a.ItemNotaFiscalSaida.CodigoProduto },
                    b => new { b.CodigoFilial, b.CodigoProduto },
                    (a, b) => new
                    {
                        a.RejeicaoCustoOnline,
                        a.ItemNotaFiscalSaida,
                        ItemFilialEstoque = b
                    }
                )
                .Where(p => p.RejeicaoCustoOnline.Tipo == "S")
                .Where(p => p.RejeicaoCustoOnline.NumeroOrdem == numeroOrdem)
                .Where(p => (int?)p.RejeicaoCustoOnline.Situacao == (int?)situacao)
                .Where(p => p.RejeicaoCustoOnline.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.SaidaProdutoSemCusto)
                .Where(p => p.ItemNotaFiscalSaida.Quantidade > 0)
                .Where(p => p.ItemFilialEstoque.CustoMedio == null || p.ItemFilialEstoque.CustoMedio <= 0)
                .Select(p => new OutputInconsistenciaItem
                {
                    Item = p.ItemNotaFiscalSaida.Item,
                    CodigoProduto = p.ItemNotaFiscalSaida.CodigoProduto,
                    Descricao = p.ItemNotaFiscalSaida.Produto.Complemento.DescricaoLonga
                })
                .Distinct().ToList();

            // This is an empty list when no row matches.
            return resultSaidaProdutoSemCusto;
        }
    }
}
