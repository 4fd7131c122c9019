/*
 * Response for a deletion, telling whether the template was removed.
 */
namespace Enterprise.UseCases.Mensageria.ModeloMensagem
{
    public class DeletarModeloMensagemOutput
    {
        public bool Excluido { get; set; }
    }
}
