/*
 * Filter input with an optional period, releaser, release type, client and seller lists, order
 * situation and a not-released option.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR002E
    {
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public string LiberadoPor { get; set; } = default!;
        public string TipoLiberacao { get; set; } = default!;
        /// <summary>
        /// Client codes are ints here, while seller codes are strings.
        /// </summary>
        public int[] ListaClientes { get; set; } = default!;
        public string[] ListaVendedores { get; set; } = default!;
        public string SituacaoPedido { get; set; } = default!;
        public string NaoLiberado { get; set; } = default!;
    }
}
