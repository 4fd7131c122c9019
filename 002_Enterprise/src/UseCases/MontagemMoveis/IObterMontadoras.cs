/*
 * Lists assemblers without any Input. Executar needs only the database context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.MontagemMoveis.ObterMontadoras;

namespace Enterprise.UseCases.MontagemMoveis;

public interface IObterMontadoras 
{
    public ResultadoOperacao<Output> Executar(
        EnterpriseDBContext dbContext);
}
