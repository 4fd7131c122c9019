/*
 * Lists orders for separation and checking, returning ObterPedidosSeparacaoConferencia.Output
 * through the database context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Separacao.ObterPedidosSeparacaoConferencia;

namespace Enterprise.UseCases.Separacao;

public interface IObterPedidosSeparacaoConferencia
{
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext);
}
