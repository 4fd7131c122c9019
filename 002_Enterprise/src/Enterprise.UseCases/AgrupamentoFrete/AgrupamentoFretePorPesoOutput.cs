/*
 * Output that carries the grouping result as a list of AgrupamentoFretePorPesoOutputItem records.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.AgrupamentoFrete
{
    public record AgrupamentoFretePorPesoOutput
    {
        public List<AgrupamentoFretePorPesoOutputItem> DadosAgrupamento { get; set; }
    }
}
