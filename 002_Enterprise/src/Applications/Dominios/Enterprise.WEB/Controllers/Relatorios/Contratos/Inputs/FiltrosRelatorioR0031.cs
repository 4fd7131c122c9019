/*
 * Filter input with a branch, an optional period, an optional user id, an option string, a note
 * number and product codes.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR0031
    {
        public string Filial { get; set; } = default!;
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        /// <summary>
        /// Null means no user was given.
        /// </summary>
        public int? Usuario { get; set;}
        public string Opcao { get; set; } = default!;
        public string NumeroNota { get; set; } = default!;
        public string[] ListaCodigoProduto { get; set; } = default!;
    }
}
