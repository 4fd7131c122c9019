/*
 * Declares a dataset tagged as report R0013 that adds no logic and reuses
 * PosicaoFisicaEstoqueDataSet unchanged.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Estoque.PosicaoFisicaEstoque
{
    [Relatorio("R0013")]
    public class PosicaoFisicaEstoqueAtualModeloSeisDataSet : PosicaoFisicaEstoqueDataSet
    {
        /// <summary>
        /// Passes every argument straight to the base constructor; only the filter type,
        /// FiltrosRelatorioR0013, is specific to this report.
        /// </summary>
        public PosicaoFisicaEstoqueAtualModeloSeisDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0013 filtros, ParametrosImutaveis parametrosImutaveis, TipoDeRelatorio tipoDeRelatorio) : base(dbContext, filtros, parametrosImutaveis, tipoDeRelatorio)
        {
        }
    }
}
