/*
 * Record that carries a NumeroOrdem, a cost date-time and a TipoNota, compared by value.
 */
using System;

namespace Enterprise.UseCases.CustoMedio
{
    public record NotaParaReprocessamento
    {
        public int NumeroOrdem { get; set; }
        public DateTime DataHoraCusto { get; set; }
        public TipoNota TipoNota { get; set; }
    }
}
