
/*
 * Contract whose Input parameter is named filtros. Its implementer receives an
 * IAtualizarTabelaClassificacaoTributaria on each call alongside the database context.
 */
namespace Enterprise.UseCases.ClassificacaoTributaria
{
	public interface IListarClassificacaoTributaria
	{
		ResultadoOperacao<ListarClassificacaoTributaria.Output> Executar(ListarClassificacaoTributaria.Input filtros,
																		EnterpriseDBContext dbContext,
																		IAtualizarTabelaClassificacaoTributaria atualizarTabelaClassificacaoTributaria);
	}
}
