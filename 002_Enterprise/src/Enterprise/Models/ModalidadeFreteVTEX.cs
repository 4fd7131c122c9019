/*
 * Freight mode entry on BaseTabela with string Codigo and NomeInterno; Desativado is stored as an
 * int, not a bool.
 */
namespace Enterprise.Models
{
    public class ModalidadeFreteVTEX : BaseTabela
    {
        public string Codigo { get; set; }
        public string NomeInterno { get; set; }
        public string Descricao { get; set; }
        public int Desativado { get; set; }
    }
}
