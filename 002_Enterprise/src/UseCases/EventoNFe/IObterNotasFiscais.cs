/*
 * Contract returning ObterNotasFiscais.Output for an Input, read through the supplied database
 * context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.EventoNFe.ObterNotasFiscais;

namespace Enterprise.UseCases.EventoNFe;

public interface IObterNotasFiscais
{
    public ResultadoOperacao<Output> Executar(Input input,EnterpriseDBContext dbContext);
}
