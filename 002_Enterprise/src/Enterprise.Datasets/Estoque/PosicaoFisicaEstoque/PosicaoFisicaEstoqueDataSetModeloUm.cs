/*
 * Declares a dataset class tagged with report code R000E that only passes the context, its R000E
 * filters, the fixed parameters and the report type to PosicaoFisicaEstoqueDataSet.
 */
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Estoque.PosicaoFisicaEstoque;

[Relatorio("R000E")]
public class PosicaoFisicaEstoqueAtualModeloUmDataSet : PosicaoFisicaEstoqueDataSet
{
	public PosicaoFisicaEstoqueAtualModeloUmDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR000E filtros, ParametrosImutaveis parametrosImutaveis, PosicaoFisicaEstoqueDataSet.TipoDeRelatorio tipoDeRelatorio) :
		base(dbContext, filtros, parametrosImutaveis, tipoDeRelatorio)
	{
	}
}
