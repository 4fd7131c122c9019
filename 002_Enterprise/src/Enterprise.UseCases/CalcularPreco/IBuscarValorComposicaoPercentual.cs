/*
 * Input and output records with the same input shape as the other two, returning a decimal Valor.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco
{
    public record BuscarValorComposicaoPercentualInput
    {
        /// <summary>
        /// Starts as an empty list, not null, unless a caller assigns null.
        /// </summary>
        public List<ItemComposicao> Composicoes { get; set; } = new();
        public int OidTipoPesquisa { get; set; }
    }

    public record BuscarValorComposicaoPercentualOutput
    {
        public decimal Valor { get; set; }
    }
}
