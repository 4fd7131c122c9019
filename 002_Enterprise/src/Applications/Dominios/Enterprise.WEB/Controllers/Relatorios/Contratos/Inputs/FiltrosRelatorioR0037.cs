/*
 * Counterpart of FiltrosRelatorioR0036 keyed on an origin branch; it adds a substitution tax print
 * option and names its period DataInicial and DataFinal.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR0037
    {
        public string CodigoFilial { get; set; } = default!;
        public string CodigoFilialOrigem { get; set; } = default!;
        public string NotaFiscal { get; set; } = default!;
        public string Serie { get; set; } = default!;
        public string ImprimirDescricaoLonga { get; set; } = default!;
        public string ImprimirSubstituicaoTributaria { get; set; } = default!;
        /// <summary>
        /// Both period bounds are non-nullable DateTime values and default to DateTime.MinValue
        /// when omitted.
        /// </summary>
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public string[] ListaTpos { get; set; } = default!;
        public int[] ListaClientes { get; set; } = default!;
        public int[] ListaFornecedores { get; set; } = default!;
    }
}
