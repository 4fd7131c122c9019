/*
 * Result of flagging a budget as in use on the collector: load list, order, and affected item
 * numbers, with and without lot.
 */
namespace Enterprise.UseCases.Coletor.Contratos
{
    public record SinalizarOrcamentoEmUsoNoColetorOutput
    {
        public int NumeroListaCarga { get; set; }
        public int NumeroPedido { get; set; }
        public List<int> NumeroItensAfetados { get; set; }
        public List<int> NumeroItensComLoteAfetados { get; set; }
    }
}
