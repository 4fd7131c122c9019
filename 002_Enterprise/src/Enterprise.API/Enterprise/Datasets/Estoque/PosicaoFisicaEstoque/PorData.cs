/*
 * Binds report code R0005 to a dataset class that adds no members of its own to
 * PosicaoFisicaEstoqueDataSet.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Estoque.PosicaoFisicaEstoque.PorData;

[Relatorio("R0005")]
public class PosicaoFisicaEstoquePorDataModeloUmDataSet : PosicaoFisicaEstoqueDataSet
{
    /// <summary>
    /// Passes all four arguments, including the R0005 filters, unchanged to the base constructor.
    /// </summary>
    public PosicaoFisicaEstoquePorDataModeloUmDataSet(
        EnterpriseDBContext dbContext,
        FiltrosRelatorioR0005 filtros,
        ParametrosImutaveis parametrosImutaveis,
        TipoDeRelatorio tipoDeRelatorio
    ) : base(dbContext, filtros, parametrosImutaveis, tipoDeRelatorio) {}
}
