
/*
 * Contract with no Input that takes only a database context.
 */
namespace Enterprise.UseCases.CustoMedio
{
    public interface IObterListaMotivoRejeicao
    {
        ResultadoOperacao<ObterListaMotivoRejeicao.Output> Executar(EnterpriseDBContext dbContext);
    }
}
