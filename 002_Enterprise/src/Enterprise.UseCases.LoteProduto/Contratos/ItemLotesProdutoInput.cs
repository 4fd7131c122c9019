using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.LoteProduto.Contratos;

/// <summary>
/// Item (produto) com a lista de lotes informada na reserva de lotes do pedido e na movimentação de fluxo de lote da nota de entrada.
/// </summary>
public record ItemLotesProdutoInput
{
    public String CodigoProduto {get;set;}

    public List<LoteProdutoInput> ListaLotes {get;set;}
}
