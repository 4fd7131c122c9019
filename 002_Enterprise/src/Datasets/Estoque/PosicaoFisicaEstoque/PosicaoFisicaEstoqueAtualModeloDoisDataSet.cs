/*
 * Declares a dataset tagged as report R000F that adds no logic and reuses
 * PosicaoFisicaEstoqueDataSet unchanged.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Estoque.PosicaoFisicaEstoque
{
    [Relatorio("R000F")]
    public class PosicaoFisicaEstoqueAtualModeloDoisDataSet : PosicaoFisicaEstoqueDataSet
    {
        /// <summary>
        /// Passes every argument straight to the base constructor; only the filter type,
        /// FiltrosRelatorioR000F, is specific to this report.
        /// </summary>
        public PosicaoFisicaEstoqueAtualModeloDoisDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR000F filtros, ParametrosImutaveis parametrosImutaveis, TipoDeRelatorio tipoDeRelatorio) : base(dbContext, filtros, parametrosImutaveis, tipoDeRelatorio)
        {
        }
    }
}
