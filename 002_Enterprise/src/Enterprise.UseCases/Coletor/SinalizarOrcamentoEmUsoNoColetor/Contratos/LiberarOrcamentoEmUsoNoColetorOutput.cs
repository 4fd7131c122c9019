/*
 * Result of releasing an order's load from collector use: load, order, and affected item numbers
 * with and without lot.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Coletor.Contratos
{
    public record LiberarOrcamentoEmUsoNoColetorOutput
    {
        public int NumeroListaCarga { get; set; }
        public int NumeroPedido { get; set; }
        public List<int> NumeroItensAfetados { get; set; }
        public List<int> NumeroItensComLoteAfetados { get; set; }
    }
}
