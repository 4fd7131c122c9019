/*
 * Queue states of an intercompany schedule, numbered implicitly from zero.
 */
namespace Enterprise;

public enum AgendamentoIntercompanyStatus : int
{
    NaFilaDeProcessamento,
    ProcessadoComSucesso,
    ProcessadoComErro,
    RetiradoDaFila
}
