/*
 * Asynchronously registers an intercompany scheduling event and reports success as a bool inside
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.Mensageria;

public interface IRegistrarCadastroAgendamentoIntercompany
{
    Task<ResultadoOperacao<bool>> Registrar(EventoCadastroAgendamentoIntercompanyInput dados);
}
