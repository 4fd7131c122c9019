/*
 * Builds a summary commission report by status. The constructor sets the base's ModeloAnalitico to
 * false and ModeloPorStatus to true. _Carregar then loads rows through the base's
 * _CarregarDadosPorModelo and merges them into one row per status, commission percentage, seller,
 * assisted-sale flag and branch. Sale, cancellation and return values and their commissions are
 * summed in each merged row. The rows are sorted by the chosen report order, stored in Dados, and
 * the dataset is returned as a success result.
 */
using Enterprise.Datasets.Comissao;
using Enterprise.Datasets.Lib;
using Enterprise.DB;
namespace Enterprise.Datasets.Comissao.Produto;

[Relatorio("R003F")]
public class ComissaoPorProdutoSinteticoPorStatusDataSet : ComissaoPorProdutoDataSetBase
{
    public ComissaoPorProdutoSinteticoPorStatusDataSet(EnterpriseDBContext dbContext, FiltrosComissaoPorProduto filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
    {
        // These flags are set here, before any call to _Carregar, so they already hold their
        // values when loading runs.
        ModeloAnalitico = false;
        ModeloPorStatus = true;
    }

    public override ResultadoOperacao<ComissaoPorProdutoDataSetBase> _Carregar()
    {
        // The loaded rows can hold several entries for the same key combination; the grouping
        // below merges them.
        var temp_dados = this._CarregarDadosPorModelo<ObjetoFinalComissaoPorProdutoSinteticoPorStatus>();

        // Rows match only when all seven key fields are equal. For example, two rows with the same
        // status, percentage, seller, assisted flag and branch, with ValorVenda 100 and 50, become
        // one row with ValorVenda 150. Rows with a different PercentualComissao stay separate.
        // VendaAssistida is always part of the key, even when ExibirOrigemVenda is off.
        // AsQueryable types the variable as IQueryable, so each OrderBy chain below can be
        // assigned back to it.
        var dados = temp_dados.GroupBy(x => new { x.CodigoStatus, x.DescricaoStatus, x.PercentualComissao, x.CodigoVendedor, x.NomeVendedor, x.VendaAssistida, x.CodigoFilial }).Select(g => new ObjetoFinalComissaoPorProdutoSinteticoPorStatus
        {
            CodigoStatus = g.Key.CodigoStatus,
            DescricaoStatus = g.Key.DescricaoStatus,
            PercentualComissao = g.Key.PercentualComissao,
            CodigoVendedor = g.Key.CodigoVendedor,
            NomeVendedor = g.Key.NomeVendedor,
            VendaAssistida = g.Key.VendaAssistida,
            CodigoFilial = g.Key.CodigoFilial,
            ValorVenda = g.Sum(x => x.ValorVenda),
            ComissaoVenda = g.Sum(x => x.ComissaoVenda),
            ValorCancelamento = g.Sum(x => x.ValorCancelamento),
            ComissaoCancelamento = g.Sum(x => x.ComissaoCancelamento),
            ValorDevolucao = g.Sum(x => x.ValorDevolucao),
            ComissaoDevolucao = g.Sum(x => x.ComissaoDevolucao),
        }).AsQueryable();

        // Every order starts with seller name and then seller code. Order 1 goes straight to
        // status. Orders 2, 3 and 4 first sort ascending by ValorVenda, PercentualComissao or
        // ValorDevolucao. Any other value leaves the rows in the order produced by the grouping.
        if (this.OrdemRelatorio == 1)
        {
            // When the sale origin is shown, VendaAssistida is sorted after the status code and
            // before the branch. This keeps assisted and unassisted rows for the same status next
            // to each other.
            if (this.ExibirOrigemVenda)
            {
                dados = dados.OrderBy(x => x.NomeVendedor)
                             .ThenBy(x => x.CodigoVendedor)
                             .ThenBy(x => x.DescricaoStatus)
                             .ThenBy(x => x.CodigoStatus)
                             .ThenBy(x => x.VendaAssistida)
                             .ThenBy(x => x.CodigoFilial);
            }
            else
            {
                dados = dados.OrderBy(x => x.NomeVendedor)
                             .ThenBy(x => x.CodigoVendedor)
                             .ThenBy(x => x.DescricaoStatus)
                             .ThenBy(x => x.CodigoStatus)
                             .ThenBy(x => x.CodigoFilial);
            }
        }
        else if (this.OrdemRelatorio == 2)
        {
            if (this.ExibirOrigemVenda)
            {
                dados = dados.OrderBy(x => x.NomeVendedor)
                             .ThenBy(x => x.CodigoVendedor)
                             .ThenBy(x => x.ValorVenda)
                             .ThenBy(x => x.DescricaoStatus)
                             .ThenBy(x => x.CodigoStatus)
                             .ThenBy(x => x.VendaAssistida)
                             .ThenBy(x => x.CodigoFilial);
            }
            else
            {
                dados = dados.OrderBy(x => x.NomeVendedor)
                             .ThenBy(x => x.CodigoVendedor)
                             .ThenBy(x => x.ValorVenda)
                             .ThenBy(x => x.DescricaoStatus)
                             .ThenBy(x => x.CodigoStatus)
                             .ThenBy(x => x.CodigoFilial);
            }
        }
        else if (this.OrdemRelatorio == 4)
        {
            if (this.ExibirOrigemVenda)
            {
                dados = dados.OrderBy(x => x.NomeVendedor)
                             .ThenBy(x => x.CodigoVendedor)
                             .ThenBy(x => x.ValorDevolucao)
                             .ThenBy(x => x.DescricaoStatus)
                             .ThenBy(x => x.CodigoStatus)
                             .ThenBy(x => x.VendaAssistida)
                             .ThenBy(x => x.CodigoFilial);
            }
            else
            {
               dados = dados.OrderBy(x => x.NomeVendedor)
                             .ThenBy(x => x.CodigoVendedor)
                             .ThenBy(x => x.ValorDevolucao)
                             .ThenBy(x => x.DescricaoStatus)
                             .ThenBy(x => x.CodigoStatus)
                             .ThenBy(x => x.CodigoFilial);
            }
        }
        else if (this.OrdemRelatorio == 3)
        {
            if (this.ExibirOrigemVenda)
            {
                dados = dados.OrderBy(x => x.NomeVendedor)
                             .ThenBy(x => x.CodigoVendedor)
                             .ThenBy(x => x.PercentualComissao)
                             .ThenBy(x => x.DescricaoStatus)
                             .ThenBy(x => x.CodigoStatus)
                             .ThenBy(x => x.VendaAssistida)
                             .ThenBy(x => x.CodigoFilial);
            }
            else
            {
                dados = dados.OrderBy(x => x.NomeVendedor)
                             .ThenBy(x => x.CodigoVendedor)
                             .ThenBy(x => x.PercentualComissao)
                             .ThenBy(x => x.DescricaoStatus)
                             .ThenBy(x => x.CodigoStatus)
                             .ThenBy(x => x.CodigoFilial);
            }
        }

        // ToList runs the grouping and sorting once and stores the result. This method has no
        // failure path of its own and always returns Sucesso wrapping this dataset.
        this.Dados = dados.ToList();
        return ResultadoOperacao<ComissaoPorProdutoDataSetBase>.Sucesso(this);
    }
}
