/*
 * Input and output records: a list of ItemComposicao plus OidTipoPesquisa go in, a decimal
 * Percentual comes out.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco
{
    public record BuscarPercentualComposicaoValorInput
    {
        /// <summary>
        /// Starts as an empty list, not null, unless a caller assigns null.
        /// </summary>
        public List<ItemComposicao> Composicoes { get; set; } = new();
        public int OidTipoPesquisa { get; set; }
    }

    public record BuscarPercentualComposicaoValorOutput
    {
        public decimal Percentual { get; set; }
    }
}
