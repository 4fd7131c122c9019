/*
 * Searches supplier purchase orders, optionally within an inclusive date range, and returns one
 * page of them as PedidoDeCompraOutput wrapped in a PagedResult. Executar hands the work to
 * _ObterNoBanco, which builds the filtered, date-ordered query and pages it through
 * Paging.GetPaged. For each order on the page it then loads the items with their compositions and
 * the installments with their cash-flow forecasts before converting the order. An empty page is
 * reported as an ERRO result, which Executar rewraps under code E000B.
 */
using Microsoft.EntityFrameworkCore;

using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.PedidoDeCompra.Contratos;
using Enterprise.UseCases.PedidoDeCompra.Conversores;

namespace Enterprise.UseCases.PedidoDeCompra
{
    public class BuscarPedidosDeCompras
    {
        /// <summary>
        /// As in the single-order search, a failed lookup becomes error E000B with %mensagem taken
        /// from the inner error text, and any exception is converted into a result instead of
        /// propagating.
        /// </summary>
        public ResultadoOperacao<PagedResult<PedidoDeCompraOutput>> Executar(FiltrosBuscaPedidoDeCompraInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoDaBusca = _ObterNoBanco(filtros, dbContext);

                return resultadoDaBusca.Status == StatusOperacao.SUCESSO ? resultadoDaBusca : new ResultadoOperacao<PagedResult<PedidoDeCompraOutput>>()
                {
                    Resultado = default,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000B",
                        Mensagem = new ObterMensagemErro().Executar("E000B", new Dictionary<string, string>
                        {
                            { "%mensagem", resultadoDaBusca.Erro.Mensagem }
                        })
                    }
                };
            }
            catch (Exception ex)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<PagedResult<PedidoDeCompraOutput>>.Obter(ex);
            }
        }

        private ResultadoOperacao<PagedResult<PedidoDeCompraOutput>> _ObterNoBanco(FiltrosBuscaPedidoDeCompraInput filtros, EnterpriseDBContext dbContext)
        {
            List<PedidoFornecedor> pedidosFornecedor = new List<PedidoFornecedor>();

            List<PedidoDeCompraOutput> pedidosDeCompraOutput = new List<PedidoDeCompraOutput>();

            _ = new Log("BuscarPedidoDeCompras");

            var pedidos = dbContext.PedidosFornecedores.Select(x => x);

            // A null DataInicial or DataFinal leaves that side of the range open. Both comparisons
            // use only the date part, so an order placed late on the final day still matches.
            // Orders without a DataPedido are excluded whenever either bound is set.
            pedidos = filtros.DataInicial == default ? pedidos : pedidos.Where(x => x.DataPedido.HasValue && x.DataPedido.Value.Date >= filtros.DataInicial.Value.Date);

            pedidos = filtros.DataFinal == default ? pedidos : pedidos.Where(x => x.DataPedido.HasValue && x.DataPedido.Value.Date <= filtros.DataFinal.Value.Date);

            // Sorting comes before GetPaged, so each page is a consecutive slice of the orders
            // sorted by date.
            pedidos = pedidos.OrderBy(x => x.DataPedido.Value);

            var paginacao = Paging.GetPaged(pedidos, filtros.NumeroPagina, filtros.TamanhoPagina);

            pedidosFornecedor = paginacao?.Entities?.ToList();

            // For each order on the page, items, compositions and installments are queried
            // separately: one query for items, one per item for compositions, and one for
            // installments. A page of 10 orders with 2 items each therefore runs 10 × (1 + 2 + 1)
            // = 40 queries.
            pedidosFornecedor?.ForEach(x =>
            {
                var itensPedidosComComposicoes = new List<Tuple<ItemPedidoFornecedor, List<Composicao>>>();

                var itensPedidos = dbContext.ItensPedidoFornecedor.Where(y => y.NumeroPedido == x.NumeroPedido).ToList();

                itensPedidos?.ForEach(i =>
                {
                    var composicoes = dbContext.Composicoes.Where(c => c.NumeroPedido == x.NumeroPedido && c.CodigoProduto == i.CodigoProduto).ToList();

                    itensPedidosComComposicoes.Add(new Tuple<ItemPedidoFornecedor, List<Composicao>>(i, composicoes));
                });

                // Include brings each installment's PrevisaoFluxo in the same query, so the pairs
                // built below need no further lookup.
                var previsoesFornecedorComFluxo = dbContext.PrevisoesFornecedores
                    .Select(p => p)
                    .Include(p => p.PrevisaoFluxo);

                var parcelasPedidoComPrevisoesFluxo = new List<Tuple<PrevisaoFornecedor, PrevisaoFluxo>>();

                var parcelas = previsoesFornecedorComFluxo.Where(p => p.NumeroPedido == x.NumeroPedido).ToList();

                parcelas?.ForEach(p => parcelasPedidoComPrevisoesFluxo.Add(new Tuple<PrevisaoFornecedor, PrevisaoFluxo>(p, p.PrevisaoFluxo)));

                pedidosDeCompraOutput.Add(new ConversorPedidoDeComprasOutput().ConverterPedidoDeCompraEmPedidoDeComprasOutput(x, itensPedidosComComposicoes, parcelasPedidoComPrevisoesFluxo));
            });

            // A page with no orders counts as a failed search rather than an empty success, and
            // the paging counts are then not returned.
            var temRetornoDaPesquisa = pedidosDeCompraOutput != null && pedidosDeCompraOutput.Count > 0;

            // On failure the message is filtros formatted through string interpolation, which
            // Executar inserts into the E000B text.
            var result = new ResultadoOperacao<PagedResult<PedidoDeCompraOutput>>()
            {
                Resultado = temRetornoDaPesquisa == false ? default : new PagedResult<PedidoDeCompraOutput>
                {
                    ActualPage = paginacao.ActualPage,
                    PageCount = paginacao.PageCount,
                    PageSize = paginacao.PageSize,
                    RowsCount = paginacao.RowsCount,
                    Entities = pedidosDeCompraOutput
                },
                Erro = temRetornoDaPesquisa ? default : new ErroSistema
                {
                    Mensagem = $"{filtros}"
                }
            };

            result.Status = temRetornoDaPesquisa ? StatusOperacao.SUCESSO : StatusOperacao.ERRO;

            return result;
        }
    }
}
