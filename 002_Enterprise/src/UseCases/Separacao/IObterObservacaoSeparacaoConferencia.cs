/*
 * Reads the separation-and-check note for an Input and returns
 * ObterObservacaoSeparacaoConferencia.Output.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Separacao.ObterObservacaoSeparacaoConferencia;

namespace Enterprise.UseCases.Separacao;

public interface IObterObservacaoSeparacaoConferencia
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext);
}
