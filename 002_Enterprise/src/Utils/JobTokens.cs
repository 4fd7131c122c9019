/*
 * Holds the token that identifies the session-closing job as a compile-time constant.
 */
namespace Enterprise.Utils;

public static class JobTokens
{
    public const string EncerrarSessoes = "<JOB_TOKEN_ENCERRAR_SESSOES>";
}
