
/*
 * Reports whether an operation result carries the SUCESSO status.
 */
namespace Enterprise.Validacoes;

public static class ValidarResultadoOperacao
{
    public static bool Executar<T>(ResultadoOperacao<T> resultadoOperacao)
    {
        return resultadoOperacao.Status == StatusOperacao.SUCESSO;
    }
}
