/*
 * Filter input for one branch and a destination branch, narrowed by note number, series, emission
 * period, Tpo, client and supplier.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR0036
    {
        public string CodigoFilial { get; set; } = default!;
        public string CodigoFilialDestino { get; set; } = default!;
        public string NotaFiscal { get; set; } = default!;
        public string SerieNF { get; set; } = default!;
        public string ImprimirDescricaoLonga { get; set; } = default!;
        /// <summary>
        /// Non-nullable, so an omitted emission date is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DataEmissaoInicial { get; set; }
        public DateTime DataEmissaoFinal { get; set; }
        public string[] ListaTpos { get; set; } = default!;
        public int[] ListaClientes { get; set; } = default!;
        public int[] ListaFornecedores { get; set; } = default!;
    }
}
