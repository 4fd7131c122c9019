/*
 * Declares exactly the same properties as FiltrosRelatorioR0030 but is a separate class, so the
 * two types are not interchangeable.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR0033
    {
        public string CodigoFilial { get; set; } = default!;
        /// <summary>
        /// Emission dates are nullable; an omitted bound arrives as null.
        /// </summary>
        public DateTime? EmissaoInicial { get; set; }
        public DateTime? EmissaoFinal { get; set; }
        public string ConsiderarCartaoPrazoComoValorFinanciado { get; set; } = default!;
        public string AgruparValoresPorTpo { get; set; } = default!;
        public string AgruparValoresPorMes { get; set; } = default!;
        public string[] ListaTpo { get; set; } = default!;
        public string ListarConsolidadosNaoVencidos { get; set; } = default!;
    }
}
