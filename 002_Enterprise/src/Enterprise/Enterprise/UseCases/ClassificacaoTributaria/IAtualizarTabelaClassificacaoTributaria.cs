
/*
 * Contract that takes only a database context. IListarClassificacaoTributaria receives it as a
 * collaborator.
 */
namespace Enterprise.UseCases.ClassificacaoTributaria
{
	public interface IAtualizarTabelaClassificacaoTributaria
	{
		ResultadoOperacao<AtualizarTabelaClassificacaoTributaria.Output> Executar(EnterpriseDBContext dbContext);
	}
}
