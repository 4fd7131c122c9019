using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

namespace Enterprise.Web.Seguranca;

/// <summary>
/// Lista de regras de acesso às rotas da API, montada em <c>Enterprise.DI.ObterRegrasAcesso</c>
/// e aplicada pelo <c>AuthMiddleware</c> a cada requisição.
/// Cada regra diz: para o método HTTP e o caminho (expressão regular), quando o papel (role) se
/// aplica ao contexto, a ação é PERMITIR, NEGAR ou ABSTER.
/// Avaliação: entre as regras cujo método, caminho e papel se aplicam, basta uma PERMITIR para
/// liberar a requisição (as rotas anônimas listadas depois da regra geral de negação continuam
/// abertas); sem nenhuma PERMITIR, a requisição é negada (também quando nenhuma regra se aplica).
/// </summary>
public class RegrasAcesso
{
    private readonly List<RegraAcesso> _regras = new();

    public RegrasAcesso Adicionar(MetodoHttp metodo, string caminho, Acao acao, Func<HttpContext, bool> papel)
    {
        _regras.Add(new RegraAcesso(metodo, caminho, acao, papel));
        return this;
    }

    /// <summary>
    /// Resultado da avaliação das regras para a requisição: PERMITIR ou NEGAR.
    /// </summary>
    public Acao Avaliar(HttpContext context)
    {
        var metodo = context.Request.Method;
        var caminho = context.Request.Path.Value ?? "/";

        foreach (var regra in _regras)
        {
            if (regra.Acao == Acao.ABSTER || !regra.SeAplica(metodo, caminho))
                continue;

            if (!regra.Papel(context))
                continue;

            if (regra.Acao == Acao.PERMITIR)
                return Acao.PERMITIR;
        }

        return Acao.NEGAR;
    }

    public bool Permitido(HttpContext context) => Avaliar(context) == Acao.PERMITIR;
}

public class RegraAcesso
{
    public MetodoHttp Metodo { get; }
    public Acao Acao { get; }
    public Func<HttpContext, bool> Papel { get; }

    private readonly Regex _regex;

    public RegraAcesso(MetodoHttp metodo, string caminho, Acao acao, Func<HttpContext, bool> papel)
    {
        Metodo = metodo;
        Acao = acao;
        Papel = papel;
        // Caminho inteiro, sem diferenciar maiúsculas (as rotas são publicadas em minúsculas)
        _regex = new Regex("^(?:" + caminho + ")/?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
    }

    public bool SeAplica(string metodoHttp, string caminho)
    {
        if (Metodo != MetodoHttp.TODOS && !string.Equals(Metodo.ToString(), metodoHttp, StringComparison.OrdinalIgnoreCase))
            return false;

        return _regex.IsMatch(caminho);
    }
}
