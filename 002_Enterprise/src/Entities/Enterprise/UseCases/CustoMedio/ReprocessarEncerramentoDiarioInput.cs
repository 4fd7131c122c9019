/*
 * Input for ReprocessarEncerramentoDiario: an inclusive date range, compared by date only, and the
 * product codes whose daily snapshots are rebuilt.
 */
using Enterprise.DB;
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.CustoMedio
{
    public record ReprocessarEncerramentoDiarioInput
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public List<string> CodigosProdutos { get; set; }
    }
}
