/*
 * Identifies the table and key to lock, and the user holding the lock.
 */
namespace Enterprise.UseCases.ControleExclusividade.Contratos
{
    public record ControleExclusividadeInput
    {
        public string NomeTabela { get; set; }
        public string Chave { get; set; }  
        public int OidUsuario { get; set; }
    }
}
