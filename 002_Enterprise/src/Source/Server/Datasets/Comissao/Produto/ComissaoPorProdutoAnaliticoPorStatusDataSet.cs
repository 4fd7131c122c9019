/*
 * Builds the row list for report R003D, a per-status analytic view of commission by product. The
 * constructor switches the shared base into its analytic, per-status mode. _Carregar then loads
 * the detail rows through the base class, merges rows that share the same status, rate, seller,
 * product, assisted-sale flag and branch, and orders them according to the chosen report order. It
 * stores the result in Dados and returns this instance wrapped as a success.
 */
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;


namespace Enterprise.Datasets.Comissao.Produto
{
    [Relatorio("R003D")]
    public class ComissaoPorProdutoAnaliticoPorStatusDataSet : ComissaoPorProdutoDataSetBase
    {
        /// <summary>
        /// The base constructor has already run when these two flags are set, so only code that
        /// runs after construction sees them.
        /// </summary>
        public ComissaoPorProdutoAnaliticoPorStatusDataSet(EnterpriseDBContext dbContext, FiltrosComissaoPorProduto filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
            ModeloAnalitico = true;
            ModeloPorStatus = true;
        }

        public override ResultadoOperacao<ComissaoPorProdutoDataSetBase> _Carregar()
        {
            // The generic argument fixes the row type that the base loader returns, so the
            // grouping below can read the status fields.
            var dadosTodos = _CarregarDadosPorModelo<ObjetoFinalComissaoPorProdutoAnaliticoPorStatus>();

            // Every field except the six monetary ones forms the key, and those six are summed;
            // for example, two rows with the same key and ValorVenda 100 and 50 become one row
            // with ValorVenda 150. AsQueryable makes the variable an IQueryable, so each OrderBy
            // chain below can be assigned back to it.
            var agrupado = dadosTodos
                .GroupBy(x => new { x.CodigoStatus, x.DescricaoStatus, x.PercentualComissao, x.CodigoVendedor, x.NomeVendedor, x.CodigoProduto, x.DescricaoProduto, x.VendaAssistida, x.CodigoFilial })
                .Select(g => new ObjetoFinalComissaoPorProdutoAnaliticoPorStatus
                {
                    CodigoStatus = g.Key.CodigoStatus,
                    DescricaoStatus = g.Key.DescricaoStatus,
                    PercentualComissao = g.Key.PercentualComissao,
                    CodigoVendedor = g.Key.CodigoVendedor,
                    NomeVendedor = g.Key.NomeVendedor,
                    CodigoProduto = g.Key.CodigoProduto,
                    DescricaoProduto = g.Key.DescricaoProduto,
                    VendaAssistida = g.Key.VendaAssistida,
                    CodigoFilial = g.Key.CodigoFilial,
                    ValorVenda = g.Sum(x => x.ValorVenda),
                    ComissaoVenda = g.Sum(x => x.ComissaoVenda),
                    ValorCancelamento = g.Sum(x => x.ValorCancelamento),
                    ComissaoCancelamento = g.Sum(x => x.ComissaoCancelamento),
                    ValorDevolucao = g.Sum(x => x.ValorDevolucao),
                    ComissaoDevolucao = g.Sum(x => x.ComissaoDevolucao)
                })
                .AsQueryable();

            // Each order starts with seller name and seller code, and ends with status, product
            // and branch as tie-breakers. Any OrdemRelatorio other than 1 to 4 applies no sort, so
            // the rows keep the order produced by the grouping.
            if (OrdemRelatorio == 1)
            {
                // When the sale origin is shown, VendaAssistida is added just before the branch,
                // so assisted and non-assisted rows of the same product come out next to each
                // other.
                if (ExibirOrigemVenda)
                {
                    agrupado = agrupado.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor)
                                             .ThenBy(x => x.DescricaoStatus).ThenBy(x => x.CodigoStatus)
                                             .ThenBy(x => x.DescricaoProduto).ThenBy(x => x.CodigoProduto)
                                             .ThenBy(x => x.VendaAssistida).ThenBy(x => x.CodigoFilial);
                }
                else
                {
                    agrupado = agrupado.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor)
                                             .ThenBy(x => x.DescricaoStatus).ThenBy(x => x.CodigoStatus)
                                             .ThenBy(x => x.DescricaoProduto).ThenBy(x => x.CodigoProduto)
                                             .ThenBy(x => x.CodigoFilial);
                }
            }
            else if (OrdemRelatorio == 2)
            {
                // Order 2 puts ascending ValorVenda right after the seller, so within each seller
                // the smaller sales come first.
                if (ExibirOrigemVenda)
                {
                    agrupado = agrupado.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor).ThenBy(x => x.ValorVenda)
                                             .ThenBy(x => x.DescricaoStatus).ThenBy(x => x.CodigoStatus)
                                             .ThenBy(x => x.DescricaoProduto).ThenBy(x => x.CodigoProduto)
                                             .ThenBy(x => x.VendaAssistida).ThenBy(x => x.CodigoFilial);
                }
                else
                {
                    agrupado = agrupado.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor).ThenBy(x => x.ValorVenda)
                                             .ThenBy(x => x.DescricaoStatus).ThenBy(x => x.CodigoStatus)
                                             .ThenBy(x => x.DescricaoProduto).ThenBy(x => x.CodigoProduto)
                                             .ThenBy(x => x.CodigoFilial);
                }
            }
            else if (OrdemRelatorio == 4)
            {
                // Order 4 is checked before order 3 here, but the branches are exclusive, so the
                // order of the checks has no effect.
                if (ExibirOrigemVenda)
                {
                    // Ascending ValorDevolucao right after the seller groups each seller's rows
                    // from the smallest return total upward.
                    agrupado = agrupado.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor).ThenBy(x => x.ValorDevolucao)
                                             .ThenBy(x => x.DescricaoStatus).ThenBy(x => x.CodigoStatus)
                                             .ThenBy(x => x.DescricaoProduto).ThenBy(x => x.CodigoProduto)
                                             .ThenBy(x => x.VendaAssistida).ThenBy(x => x.CodigoFilial);
                }
                else
                {
                    agrupado = agrupado.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor).ThenBy(x => x.ValorDevolucao)
                                             .ThenBy(x => x.DescricaoStatus).ThenBy(x => x.CodigoStatus)
                                             .ThenBy(x => x.DescricaoProduto).ThenBy(x => x.CodigoProduto)
                                             .ThenBy(x => x.CodigoFilial);
                }
            }
            else if (OrdemRelatorio == 3)
            {
                if (ExibirOrigemVenda)
                {
                    // Order 3 sorts by commission rate within each seller, ascending.
                    agrupado = agrupado.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor).ThenBy(x => x.PercentualComissao)
                                             .ThenBy(x => x.DescricaoStatus).ThenBy(x => x.CodigoStatus)
                                             .ThenBy(x => x.DescricaoProduto).ThenBy(x => x.CodigoProduto)
                                             .ThenBy(x => x.VendaAssistida).ThenBy(x => x.CodigoFilial);
                }
                else
                {
                    agrupado = agrupado.OrderBy(x => x.NomeVendedor).ThenBy(x => x.CodigoVendedor).ThenBy(x => x.PercentualComissao)
                                             .ThenBy(x => x.DescricaoStatus).ThenBy(x => x.CodigoStatus)
                                             .ThenBy(x => x.DescricaoProduto).ThenBy(x => x.CodigoProduto)
                                             .ThenBy(x => x.CodigoFilial);
                }
            }

            // ToList runs the grouping and the chosen sort once and keeps the rows in Dados.
            Dados = agrupado.ToList();

            // On this path the result is always a success carrying this instance.
            return ResultadoOperacao<ComissaoPorProdutoDataSetBase>.Sucesso(this);
        }
    }
}
