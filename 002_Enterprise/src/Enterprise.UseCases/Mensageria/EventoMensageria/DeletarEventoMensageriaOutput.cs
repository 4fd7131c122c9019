/*
 * Delete result; Excluido is true on the success path.
 */
namespace Enterprise.UseCases.Mensageria.EventoMensageria;

public class DeletarEventoMensageriaOutput
{
    public bool Excluido { get; set; }
}
