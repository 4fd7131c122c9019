/*
 * Creates session tokens for logging and checks whether a given token is valid.
 */
namespace Enterprise.Web.SSR.Sessao;

public interface IControleTokenSessaoParaLogs
{
    string CriarSessao();
    bool ValidarSessao(string tokenSessao);
}
