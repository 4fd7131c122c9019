/*
 * Input for reserving product lots: optional integration and load numbers plus the items to
 * reserve.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.LoteProduto.Contratos
{
    public record ReservarLotesProdutoInput
    {
        public int? OidIntegracao { get; set; }

        public int? NumeroCarga { get; set; }

        public List<ItemLotesProdutoInput> ListaItens { get; set; }
    }
}
