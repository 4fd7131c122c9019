/*
 * Declares a dataset tagged as report R0012 that adds no logic and reuses
 * PosicaoFisicaEstoqueDataSet unchanged.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Estoque.PosicaoFisicaEstoque
{
    [Relatorio("R0012")]
    public class PosicaoFisicaEstoqueAtualModeloCincoDataSet : PosicaoFisicaEstoqueDataSet
    {
        /// <summary>
        /// Passes every argument straight to the base constructor; only the filter type,
        /// FiltrosRelatorioR0012, is specific to this report.
        /// </summary>
        public PosicaoFisicaEstoqueAtualModeloCincoDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0012 filtros, ParametrosImutaveis parametrosImutaveis, TipoDeRelatorio tipoDeRelatorio) : base(dbContext, filtros, parametrosImutaveis, tipoDeRelatorio)
        {
        }
    }
}
