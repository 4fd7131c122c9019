/*
 * Lists the entry-invoice items of one order that carry an online cost rejection for a zeroed
 * current cost on maintenance, where the branch stock still has no positive average cost.
 * Rejections are joined to entry-invoice items by order number and item, and then to branch stock
 * by branch and product. The result is filtered and projected to item, product and long
 * description. The query is built against the given context and runs only at ToList.
 */
using System.Collections.Generic;
using System.Linq;
namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
    {

        public List<OutputInconsistenciaItem> _AvaliarEntradaManutencaoCustoCorrenteZerado(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, Enterprise.DB.EnterpriseDBContext dbContext)
        {
            var rejeicoesCustoOnline = dbContext.RejeicoesCustoOnline;

            var itens = dbContext.ItensNotasFiscaisEntradas;

            var rejeicoesCustoOnlineItens = (
                        from a in rejeicoesCustoOnline
                        join b in itens on
                            new { NumeroOrdem = a.NumeroOrdem.Value, a.Item } equals
                            new { b.NumeroOrdem, b.Item }
                        select new
                        {
                            RejeicaoCustoOnline = a,
                            ItemNotaFiscalEntrada = b,
                        });

            var itensFiliaisEstoque = dbContext.ItensFiliaisEstoque;

            var rejeicoesCustoOnlineItensItensFiliaisEstoques = from a in rejeicoesCustoOnlineItens
                                                                join b in itensFiliaisEstoque on
                                                                new { a.ItemNotaFiscalEntrada.CodigoFilial, CodigoProduto = a.ItemNotaFiscalEntrada.CodigoProduto } equals
                                                                new { b.CodigoFilial, CodigoProduto = b.CodigoProduto } select new { a.RejeicaoCustoOnline, a.ItemNotaFiscalEntrada, ItemFilialEstoque = b };

            var result = rejeicoesCustoOnlineItensItensFiliaisEstoques.Where(p => p.RejeicaoCustoOnline.Tipo == "E" && p.RejeicaoCustoOnline.NumeroOrdem == numeroOrdem)
                 .Where(p => (int?)p.RejeicaoCustoOnline.Situacao == (int)situacao)
                 .Where(p => p.RejeicaoCustoOnline.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.EntradaManutencaoCustoCorrenteZerado)
                 .Where(p => p.ItemNotaFiscalEntrada.Nota.CustoMedio == null || p.ItemNotaFiscalEntrada.Nota.CustoMedio == false)
                 .Where(p => p.ItemNotaFiscalEntrada.Quantidade > 0)
                 .Where(p => p.ItemFilialEstoque.CustoMedio == null || p.ItemFilialEstoque.CustoMedio <= 0)
                 .Select(p => new OutputInconsistenciaItem()
                 {
                     Item = p.ItemNotaFiscalEntrada.Item,
                     CodigoProduto = p.ItemNotaFiscalEntrada.CodigoProduto,
                     Descricao = p.ItemNotaFiscalEntrada.Produto.Complemento.DescricaoLonga
                 }).Distinct().ToList();


            return result;
        }
    }
}
