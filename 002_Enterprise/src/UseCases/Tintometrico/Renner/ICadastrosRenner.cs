/*
 * A registration lookup shaped like its sibling: T data goes in, and the R result comes back in
 * ResultadoOperacao.
 */
namespace Enterprise.UseCases.Tintometrico.Renner;

public interface ICadastrosRenner<T, R>
{
    ResultadoOperacao<R> ObterCadastro(T dados);
}
