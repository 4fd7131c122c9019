/*
 * Declares a dataset class tagged with report code R0023 that adds no behaviour of its own, so all
 * data loading comes from PosicaoFisicaEstoqueDataSet.
 */
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Estoque.PosicaoFisicaEstoque;

[Relatorio("R0023")]
public class PosicaoFisicaEstoqueAtualModeloUmCleanDataSet : PosicaoFisicaEstoqueDataSet
{
	/// <summary>
	/// Forwards every argument unchanged to the base constructor; only the filter type,
	/// FiltrosRelatorioR0023, differs from its sibling classes.
	/// </summary>
	public PosicaoFisicaEstoqueAtualModeloUmCleanDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0023 filtros, ParametrosImutaveis parametrosImutaveis, PosicaoFisicaEstoqueDataSet.TipoDeRelatorio tipoDeRelatorio) :
		base(dbContext, filtros, parametrosImutaveis, tipoDeRelatorio)
	{
	}
}
