/*
 * Generic tinting-system registration lookup: T data goes in, and R comes back wrapped in
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.Tintometrico.Qualyvinil;

public interface ICadastrosQualyvinil<T, R>
{
    ResultadoOperacao<R> ObterCadastro(T dados);
}
