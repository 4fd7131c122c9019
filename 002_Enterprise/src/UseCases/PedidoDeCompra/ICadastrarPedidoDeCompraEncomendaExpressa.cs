/*
 * Registers a purchase order for an express order. It receives other contracts defined here as
 * parameters: ICadastrarPedidoDeCompra, ICalcularCustos, IObterDataHoraBD, IObterProximoDiaUtil
 * and IDesfazerEncomendaExpressa, plus the database and transaction contexts.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Calendario;
using Enterprise.UseCases.SrvCusto;
using static Enterprise.UseCases.PedidoDeCompra.CadastrarPedidoDeCompraEncomendaExpressa;

namespace Enterprise.UseCases.PedidoDeCompra;

public interface ICadastrarPedidoDeCompraEncomendaExpressa
{
    public ResultadoOperacao<Output> Executar(
        Input dadosPedido,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        ICadastrarPedidoDeCompra cadastrarPedidoDeCompra,
        ICalcularCustos calcularCustos,
        IObterDataHoraBD obterDataHoraBD,
        IObterProximoDiaUtil obterProximoDiaUtil,
        IDesfazerEncomendaExpressa desfazerEncomendaExpressa);
}
