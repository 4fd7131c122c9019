/*
 * Input record holding a settable item list, which may be null since nullable checks are off.
 */
using System.Collections.Generic;
using Enterprise.UseCases.LoteProduto.Contratos;

#nullable disable

namespace Enterprise.UseCases.LoteProduto;

public record MovimentarFluxoLoteInput
{
    public List<ItemLotesProdutoInput> ListaItens { get; set; }
}
