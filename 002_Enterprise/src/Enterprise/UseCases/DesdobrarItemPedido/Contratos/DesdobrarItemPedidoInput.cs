/*
 * Declares the result of splitting an order item: a success flag and a message.
 */
namespace Enterprise.UseCases.DesdobrarItemPedido.Contratos;

public record DesdobrarItemPedidoOutput {
    public bool Sucesso { get; set; }
    public string Mensagem { get; set; }
}
