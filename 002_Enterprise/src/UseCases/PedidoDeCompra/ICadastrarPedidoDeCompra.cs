/*
 * Registers a purchase order from PedidoDeCompraInput within the caller's transaction context. It
 * also receives an ICalcularCustos cost calculator as a parameter.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.PedidoDeCompra.Contratos;
using Enterprise.UseCases.SrvCusto;

namespace Enterprise.UseCases.PedidoDeCompra;

public interface ICadastrarPedidoDeCompra
{
    public ResultadoOperacao<CadastrarPedidoDeCompraOutput> Executar(
        PedidoDeCompraInput dados,
        EnterpriseDBContext dBContext,
        ITransactionContext transactionContext,
        ICalcularCustos calcularCustos);
}
