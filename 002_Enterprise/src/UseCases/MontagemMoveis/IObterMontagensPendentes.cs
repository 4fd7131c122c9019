/*
 * Lists pending assemblies for an Input. Alongside the database context, it receives
 * IObterDataHoraBD from the caller.
 */
using Enterprise.DB;
using static Enterprise.UseCases.MontagemMoveis.ObterMontagensPendentes;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IObterMontagensPendentes
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        IObterDataHoraBD obterDataHoraBD);
}
