/*
 * Saves a separation-and-check note using the database context and IObterDataHoraBD, and returns
 * SalvarObservacaoSeparacaoConferencia.Output.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Separacao.SalvarObservacaoSeparacaoConferencia;

namespace Enterprise.UseCases.Separacao;

public interface ISalvarObservacaoSeparacaoConferencia
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD);
}
