/*
 * Input and output records: a list of ItemComposicao plus OidTipoPesquisa go in, a decimal Valor
 * comes out.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco
{
    public record BuscarValorComposicaoInput
    {
        /// <summary>
        /// Starts as an empty list, not null, unless a caller assigns null.
        /// </summary>
        public List<ItemComposicao> Composicoes { get; set; } = new();
        public int OidTipoPesquisa { get; set; }
    }

    public record BuscarValorComposicaoOutput
    {
        public decimal Valor { get; set; }
    }
}
