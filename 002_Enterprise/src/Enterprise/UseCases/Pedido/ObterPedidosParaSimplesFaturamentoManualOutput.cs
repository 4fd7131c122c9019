/*
 * Mutable record wrapping a list of single-order summary records.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Pedido;

public record ObterPedidosParaSimplesFaturamentoManualOutput
{
    public List<ObterPedidoParaSimplesFaturamentoManualOutput> Pedidos { get; set; }
}
