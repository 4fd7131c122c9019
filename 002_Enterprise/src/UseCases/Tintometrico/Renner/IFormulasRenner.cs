/*
 * A formula fetch shaped like its sibling: T data goes in, and R comes back in ResultadoOperacao.
 */
namespace Enterprise.UseCases.Tintometrico.Renner;

public interface IFormulasRenner<T, R>
{
    ResultadoOperacao<R> ObterFormulas(T dados);
}
