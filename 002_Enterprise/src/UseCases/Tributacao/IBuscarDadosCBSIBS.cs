/*
 * Fetches CBS and IBS tax data for an Input and returns BuscarDadosCBSIBS.Output.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Tributacao.BuscarDadosCBSIBS;

namespace Enterprise.UseCases.Tributacao;

public interface IBuscarDadosCBSIBS
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext);
}
