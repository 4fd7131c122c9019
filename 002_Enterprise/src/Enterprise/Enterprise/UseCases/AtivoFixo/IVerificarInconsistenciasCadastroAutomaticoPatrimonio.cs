/*
 * Contract whose implementer receives a transaction context, IObterDataHoraBD, six Definir*
 * collaborators and IBuscarInconsistenciasCiap, alongside its Input and database context.
 * ICadastrarPatrimonioPendente takes this contract plus the same six Definir* collaborators. It is
 * not given the transaction context or IBuscarInconsistenciasCiap that this contract requires.
 */
using Enterprise.DB.TransactionContext;

#nullable disable

namespace Enterprise.UseCases.AtivoFixo
{
	public interface IVerificarInconsistenciasCadastroAutomaticoPatrimonio
	{
		ResultadoOperacao<VerificarInconsistenciasCadastroAutomaticoPatrimonio.Output> Executar(VerificarInconsistenciasCadastroAutomaticoPatrimonio.Input input,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IObterDataHoraBD obterDataHoraBD,
            IDefinirPlanoContaContabil definirPlanoContaContabil,
            IDefinirContaPlanoContaContabil definirContaPlanoContaContabil,
            IDefinirPlanoContaGerencial definirPlanoContaGerencial,
            IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial,
            IDefinirContaCreditoCiap definirContaCreditoCiap,
            IDefinirContaDebitoCiap definirContaDebitoCiap,
            IBuscarInconsistenciasCiap buscarInconsistenciasCiap);
	}
}
