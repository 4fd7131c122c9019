using Enterprise.DB;
using Enterprise.UseCases.Parametro;

namespace Enterprise.Datasets.Danfe;

/// <summary>
/// Leitora simples de parâmetros para o DANFE: executa o ObterParametros no próprio processo
/// usando o DbContext informado.
/// </summary>
public static class LeitorDeParametrosDanfe
{
    /// <summary>
    /// Executa ObterParametros para o nome interno e o item informados e devolve o resultado da operação.
    /// </summary>
    public static ResultadoOperacao<ObterParametroOutput> Ler(string nomeInterno, int oidItem, EnterpriseDBContext dbContext)
    {
        // The query runs on the caller's DbContext in the same process.
        return new ObterParametros().Executar(
            new ObterParametroInput { NomeInterno = nomeInterno, OidItem = oidItem },
            dbContext,
            false);
    }

    /// <summary>
    /// Atalho que devolve só o texto do parâmetro, ou string vazia quando o item é inválido ou não há valor.
    /// </summary>
    public static string LerTexto(string nomeInterno, int oidItem, EnterpriseDBContext dbContext)
    {
        // Item ids of zero or below return empty without querying the database.
        if (oidItem <= 0)
        {
            return string.Empty;
        }

        ResultadoOperacao<ObterParametroOutput> resposta = Ler(nomeInterno, oidItem, dbContext);

        // A null result and a null Valor both become empty, so callers cannot tell a missing
        // parameter from an empty one.
        return resposta.RBang()?.Valor ?? string.Empty;
    }
}
