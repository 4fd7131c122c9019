
/*
 * Contract for DefinirContaPlanoContaContabil. ICadastrarPatrimonioPendente and
 * IVerificarInconsistenciasCadastroAutomaticoPatrimonio both take it as a parameter.
 */
#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IDefinirContaPlanoContaContabil
	{
		ResultadoOperacao<DefinirContaPlanoContaContabil.Output> Executar(DefinirContaPlanoContaContabil.Input input, EnterpriseDBContext dbContext);
	}
}
