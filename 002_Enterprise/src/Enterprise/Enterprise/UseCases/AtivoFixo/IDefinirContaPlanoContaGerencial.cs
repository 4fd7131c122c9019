
/*
 * Contract for DefinirContaPlanoContaGerencial. ICadastrarPatrimonioPendente and
 * IVerificarInconsistenciasCadastroAutomaticoPatrimonio both take it as a parameter.
 */
#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IDefinirContaPlanoContaGerencial
	{
		ResultadoOperacao<DefinirContaPlanoContaGerencial.Output> Executar(DefinirContaPlanoContaGerencial.Input input, EnterpriseDBContext dbContext);
	}
}
