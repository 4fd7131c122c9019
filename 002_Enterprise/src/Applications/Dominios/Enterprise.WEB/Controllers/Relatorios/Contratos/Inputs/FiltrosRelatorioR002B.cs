/*
 * Filter input with sale and pickup branch lists, one seller, an optional arrival date range,
 * print options and an output format.
 */
using Enterprise.Datasets.Lib;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR002B
    {
        public string[] ListaFiliaisDeVenda { get; set; } = default!;
        public string[] ListaFiliaisDeRetirada { get; set; } = default!;
        public string Vendedor { get; set; } = default!;
        public string MercadoriasRecebidas { get; set; } = default!;
        public DateTime? DataInicialChegada { get; set; }
        public DateTime? DataFinalChegada { get; set; }
        public string ImprimirDescricaoLonga { get; set; } = default!;
        /// <summary>
        /// Starts as the type's default value when not assigned.
        /// </summary>
        public FormatoSaidaRelatorio FormatoSaidaSelecionado { get; set; } = default!;
    }
}
