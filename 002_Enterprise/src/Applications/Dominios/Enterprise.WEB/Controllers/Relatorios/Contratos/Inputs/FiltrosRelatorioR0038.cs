/*
 * Filter input keyed on a branch and an origin branch, with a status, a required emission period
 * and lists of products, Tpos, clients and suppliers.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR0038
    {
        public string CodigoFilial { get; set; } = default!;
        public string CodigoFilialOrigem { get; set; } = default!;
        public string ImprimirDescricaoLonga { get; set; } = default!;
        /// <summary>
        /// Status is held as free text; its accepted values are set by the reader.
        /// </summary>
        public string Status { get; set; } = default!;
        public DateTime DataEmissaoInicial { get; set; }
        public DateTime DataEmissaoFinal { get; set; }
        /// <summary>
        /// Product codes as strings, null until assigned.
        /// </summary>
        public string[] ListaProduto { get; set; } = default!;
        public string[] ListaTpos { get; set; } = default!;
        public int[] ListaClientes { get; set; } = default!;
        public int[] ListaFornecedores { get; set; } = default!;
    }
}
