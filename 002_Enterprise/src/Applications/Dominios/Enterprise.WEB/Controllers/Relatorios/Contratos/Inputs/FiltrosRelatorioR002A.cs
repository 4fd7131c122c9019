/*
 * Filter input that selects by offer, supplier and class lists.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR002A
    {
        public int[] ListaOfertas { get; set; } = default!;
        public int[] ListaFornecedores { get; set; } = default!;
        public string[] Classes { get; set; } = default!;
        /// <summary>
        /// A single non-nullable date, so it is DateTime.MinValue when omitted instead of null.
        /// </summary>
        public DateTime DataEntreValidadeInicialFinal { get; set; }
        public string PrecoOfertaMaiorQueZero { get; set; } = default!;
        public string ImprimirDescricaoLonga { get; set; } = default!;
    }
}
