/*
 * Generic tinting-system formula lookup: T data goes in, and R comes back wrapped in
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.Tintometrico.Qualyvinil;

public interface IFormulasQualyvinil<T, R>
{
    ResultadoOperacao<R> ObterFormulas(T dados);
}
