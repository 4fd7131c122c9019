/*
 * Looks up one supplier purchase order by its number and returns it, converted to
 * PedidoDeCompraOutput, inside a ResultadoOperacao. Executar hands the database work to
 * _ObterNoBanco. That method loads the order and, only when it exists, its items with their
 * compositions and its installments with their cash-flow forecasts. It then passes all three to
 * ConversorPedidoDeComprasOutput. Failures and exceptions come back as an ERRO result rather than
 * propagating.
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
    public class BuscarPedidoDeComprasPorNumero
    {
        /// <summary>
        /// A non-success from _ObterNoBanco is rewrapped under code E000B, with the %mensagem
        /// placeholder filled from the inner error text, which there holds the order number. Any
        /// exception, including one raised by the query, becomes a result through
        /// ObterResultadoOperacaoParaExcecao.
        /// </summary>
        public ResultadoOperacao<PedidoDeCompraOutput> Executar(int numeroPedido, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoDaBusca = _ObterNoBanco(numeroPedido, dbContext);

                return resultadoDaBusca.Status == StatusOperacao.SUCESSO ? resultadoDaBusca : new ResultadoOperacao<PedidoDeCompraOutput>()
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
                return Utils.ObterResultadoOperacaoParaExcecao<PedidoDeCompraOutput>.Obter(ex);
            }
        }

        private ResultadoOperacao<PedidoDeCompraOutput> _ObterNoBanco(int numeroPedido, EnterpriseDBContext dbContext)
        {
            _ = new Log(nameof(BuscarPedidoDeComprasPorNumero));

            // SingleOrDefault yields null when no order has this number and throws when more than
            // one does; that exception is caught in Executar.
            var pedidoDeCompra = dbContext.PedidosFornecedores.Where(x => x.NumeroPedido == numeroPedido).SingleOrDefault();

            // Items and installments are queried only for an existing order; otherwise both stay
            // null and the converter is not called.
            var itensPedidoComComposicao = pedidoDeCompra != null ? _ObterItensPedidoComComposicoes(numeroPedido, dbContext) : default;

            var parcelasPedidoComPrevisoesFluxo = pedidoDeCompra != null ? _ObterParcelasComPrevisoesFluxo(numeroPedido, dbContext) : default;

            // On a miss the error message is just the order number, e.g. 42 gives "42", which
            // Executar then inserts into the E000B text.
            var result = new ResultadoOperacao<PedidoDeCompraOutput>()
            {
                Resultado = pedidoDeCompra != null ? new ConversorPedidoDeComprasOutput().ConverterPedidoDeCompraEmPedidoDeComprasOutput(pedidoDeCompra, itensPedidoComComposicao, parcelasPedidoComPrevisoesFluxo) : default,
                Erro = pedidoDeCompra != null ? default : new ErroSistema
                {
                    Mensagem = $"{numeroPedido}"
                }
            };

            // Status uses the same null test as Resultado and Erro above, so Executar's success
            // check agrees with which of the two was filled.
            result.Status = pedidoDeCompra != null ? StatusOperacao.SUCESSO : StatusOperacao.ERRO;

            return result;
        }

        private List<Tuple<PrevisaoFornecedor, PrevisaoFluxo>> _ObterParcelasComPrevisoesFluxo(int numeroPedido, EnterpriseDBContext dbContext)
        {
            var parcelasPedidoComPrevisoesFluxo = new List<Tuple<PrevisaoFornecedor, PrevisaoFluxo>>();

            var previsoesFornecedorComFluxo = dbContext.PrevisoesFornecedores
                .Select(p => p)
                .Include(p => p.PrevisaoFluxo);

            // Include loads each installment's PrevisaoFluxo in this same query, so each
            // PrevisaoFornecedor is paired with its forecast without further lookups.
            var parcelas = previsoesFornecedorComFluxo.Where(p => p.NumeroPedido == numeroPedido).ToList();

            parcelas?.ForEach(p => parcelasPedidoComPrevisoesFluxo.Add(new Tuple<PrevisaoFornecedor, PrevisaoFluxo>(p, p.PrevisaoFluxo)));

            return parcelasPedidoComPrevisoesFluxo;
        }

        private List<Tuple<ItemPedidoFornecedor, List<Composicao>>> _ObterItensPedidoComComposicoes(int numeroPedido, EnterpriseDBContext dbContext)
        {
            var itensPedidoComComposicoes = new List<Tuple<ItemPedidoFornecedor, List<Composicao>>>();

            // One query fetches the items, then each item costs one more query for its
            // compositions, matched by order number and product code; an order with 3 items
            // therefore issues 4 queries here.
            var itensPedido = dbContext.ItensPedidoFornecedor.Where(x => x.NumeroPedido == numeroPedido).ToList();

            itensPedido?.ForEach(i =>
            {
                var composicoes = dbContext.Composicoes.Where(c => c.NumeroPedido == numeroPedido && c.CodigoProduto == i.CodigoProduto).ToList();

                // Items with no compositions are still listed, paired with an empty list.
                itensPedidoComComposicoes.Add(new Tuple<ItemPedidoFornecedor, List<Composicao>>(i, composicoes));
            });

            return itensPedidoComComposicoes;
        }
    }
}
