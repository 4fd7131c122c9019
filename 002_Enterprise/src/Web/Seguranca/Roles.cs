using System.Net;
using Enterprise.DB;
using Enterprise.UseCases.Usuario;
using Microsoft.AspNetCore.Http;

namespace Enterprise.Web.Seguranca;

/// <summary>
/// Papéis usados pelas regras de acesso (<see cref="RegrasAcesso"/>): a requisição está autenticada
/// quando o token do header "Authorization" é válido para a forma de autenticação configurada em
/// AUTENTICACAO_USUARIO (ver Startup):
/// - ENTERPRISE: token da tabela web.TokenUsuario, conferido por <see cref="IValidarToken"/>;
/// - REST_LEGADO: token conferido pelo produto REST legado (IObterDadosUsuarioPorToken);
/// - NENHUM: autenticação de usuário desativada; toda requisição conta como autenticada.
/// O resultado é guardado durante a requisição (o serviço é registrado por escopo).
/// </summary>
public class Roles : IRoles
{
    private readonly IObterDadosUsuarioPorToken _obterDadosUsuarioPorToken;
    private readonly IObterDadosUsuario _obterDadosUsuario;
    private readonly IValidarToken _validarToken;
    private readonly EnterpriseDBContext _dbContext;

    private HttpContext _contextoAvaliado;
    private bool _autenticado;

    public Roles(IObterDadosUsuarioPorToken obterDadosUsuarioPorToken, IObterDadosUsuario obterDadosUsuario, IValidarToken validarToken, EnterpriseDBContext dbContext)
    {
        _obterDadosUsuarioPorToken = obterDadosUsuarioPorToken;
        _obterDadosUsuario = obterDadosUsuario;
        _validarToken = validarToken;
        _dbContext = dbContext;
    }

    public bool Autenticado(HttpContext context)
    {
        if (!ReferenceEquals(_contextoAvaliado, context))
        {
            _autenticado = _VerificarAutenticacao(context);
            _contextoAvaliado = context;
        }

        return _autenticado;
    }

    public bool NaoAutenticado(HttpContext context) => !Autenticado(context);

    /// <summary>
    /// Token do header "Authorization", lido como em ObterUsuarioLogado.
    /// </summary>
    public static string ObterToken(HttpContext context)
    {
        var token = context?.Request.Headers["Authorization"].ToString() ?? string.Empty;
        return token.Contains('%') ? WebUtility.UrlDecode(token) : token;
    }

    private bool _VerificarAutenticacao(HttpContext context)
    {
        // AUTENTICACAO_USUARIO=NENHUM
        if (_obterDadosUsuarioPorToken is ObterDadosUsuarioPorTokenImplementacaoDesativada)
            return true;

        var token = ObterToken(context);
        if (string.IsNullOrWhiteSpace(token))
            return false;

        // AUTENTICACAO_USUARIO=ENTERPRISE
        if (_obterDadosUsuarioPorToken is ObterDadosUsuarioPorToken)
            return _validarToken?.Executar(token, _dbContext, _obterDadosUsuario)?.Resultado == true;

        // AUTENTICACAO_USUARIO=REST_LEGADO (ou outra implementação)
        return _obterDadosUsuarioPorToken?.Executar(token, _dbContext, _obterDadosUsuario)?.Resultado?.OidUsuario is not null;
    }
}
