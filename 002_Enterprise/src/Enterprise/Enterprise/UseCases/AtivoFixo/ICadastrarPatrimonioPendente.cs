/*
 * Contract whose implementer receives every dependency on each call instead of holding it: an
 * IMonitorProgresso, IObterDataHoraBD, six Definir* collaborators and
 * IVerificarInconsistenciasCadastroAutomaticoPatrimonio. It gets the same six Definir*
 * collaborators that IVerificarInconsistenciasCadastroAutomaticoPatrimonio requires. It is not
 * given the ITransactionContext or IBuscarInconsistenciasCiap that contract also needs.
 */
using Enterprise.UseCases.Progresso;

namespace Enterprise.UseCases.AtivoFixo
{
    public interface ICadastrarPatrimonioPendente
    {
        ResultadoOperacao<CadastrarPatrimonioPendente.Output> Executar(CadastrarPatrimonioPendente.Input input, EnterpriseDBContext dbContext, IMonitorProgresso monitorProgresso,
            IObterDataHoraBD obterDataHoraBD,
            IDefinirPlanoContaContabil definirPlanoContaContabil,
            IDefinirContaPlanoContaContabil definirContaPlanoContaContabil,
            IDefinirPlanoContaGerencial definirPlanoContaGerencial,
            IDefinirContaPlanoContaGerencial definirContaPlanoContaGerencial,
            IDefinirContaCreditoCiap definirContaCreditoCiap,
            IDefinirContaDebitoCiap definirContaDebitoCiap,
            IVerificarInconsistenciasCadastroAutomaticoPatrimonio verificarInconsistenciasCadastroAutomaticoPatrimonio);
    }
}
