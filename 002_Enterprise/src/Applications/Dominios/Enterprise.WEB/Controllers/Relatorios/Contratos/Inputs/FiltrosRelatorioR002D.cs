/*
 * Filter input over branch, period, Tpo, supplier and client, with string switches for entries,
 * exits and events.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR002D
    {
        public string[] ListaFiliais { get; set; } = default!;
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public string[] ListaTpos { get; set; } = default!;
        public int[] ListaFornecedores { get; set; } = default!;
        public int[] ListaClientes { get; set; } = default!;
        /// <summary>
        /// One of four independent string switches; how they combine is left to the code that reads
        /// this input.
        /// </summary>
        public string ApenasNotasComDestaqueCbsIbsIs{ get; set; } = default!;
        public string ApenasEntradas { get; set; } = default!;
        public string ApenasSaidas { get; set; } = default!;
        public string ApenasEventos { get; set; } = default!;
    }
}
