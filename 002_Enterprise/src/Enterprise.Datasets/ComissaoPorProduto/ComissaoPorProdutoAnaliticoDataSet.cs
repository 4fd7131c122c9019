/*
 * Analytic variant of the product commission dataset, tagged as report R003C: the constructor
 * turns on ModeloAnalitico and _Carregar fills Dados through the base class's generic loader,
 * typed with the analytic row class, then always returns success.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Comissao.Produto
{
    [Relatorio("R003C")]
    public class ComissaoPorProdutoAnaliticoDataSet
        : ComissaoPorProdutoDataSetBase
    {
        public ComissaoPorProdutoAnaliticoDataSet(EnterpriseDBContext dbContext, FiltrosComissaoPorProduto filtros, Datasets.Lib.ParametrosImutaveis parametrosImutaveis)
           : base(dbContext, filtros, parametrosImutaveis)
        {
            ModeloAnalitico = true;
        }

        public override ResultadoOperacao<ComissaoPorProdutoDataSetBase> _Carregar()
        {
            Dados = this._CarregarDadosPorModelo<ObjetoFinalComissaoPorProdutoAnalitico>();
            return ResultadoOperacao<ComissaoPorProdutoDataSetBase>.Sucesso(this);
        }
    }
}
