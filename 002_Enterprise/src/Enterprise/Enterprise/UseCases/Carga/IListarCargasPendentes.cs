
/*
 * Contract that takes no Input, only a database context, and returns ListarCargasPendentes.Output.
 */
namespace Enterprise.UseCases.Carga
{
    public interface IListarCargasPendentes
    {
        ResultadoOperacao<ListarCargasPendentes.Output> Executar(EnterpriseDBContext dbContext);
    }
}
