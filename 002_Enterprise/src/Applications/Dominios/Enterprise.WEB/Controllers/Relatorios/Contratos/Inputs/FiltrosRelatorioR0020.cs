/*
 * Filter input carrying branch and seller lists, an optional date range and a cancellation option
 * held as text.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR0020
    {
        public string[] ListaFiliais { get; set; } = default!;
        public string[] ListaVendedores { get; set; } = default!;
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public string ConsiderarCancelamentos { get; set; } = default!;
    }
}
