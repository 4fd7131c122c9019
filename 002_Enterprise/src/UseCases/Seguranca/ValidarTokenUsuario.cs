using System;
using Enterprise.DB;
using Enterprise.UseCases.Seguranca.Common;
using Enterprise.Utils;
using System.Linq;
using Enterprise.Logging;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Usuario;
using Swashbuckle.AspNetCore.Annotations;

namespace Enterprise.UseCases.Seguranca
{
    /// <summary>
    /// Classe reesponsável por validar o token passado pelo cliente.
    /// Caso seja válido, retorna os dados do usuário. Caso contrário, retorna erro correspondente.
    /// </summary>
    public class ValidarTokenUsuario
    {
        // Log
        private Log log = new Log("ValidarTokenUsuarioEnterprise");

        public ResultadoOperacao<ValidarTokenUsuarioOutput> Executar(string token, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
        {
            try
            {
                // Looks up the token by exact hash match without change tracking. An unknown hash
                // gives null, which the validations report as "Token não encontrado."
                TokenUsuario tokenUsuario = _ObterToken(token, dbContext);

                ResultadoValidacao<string> validacao = _ExecutarValidacoes(token, tokenUsuario, dbContext);

                // On failure, the pipeline's message fills the %mensagem placeholder of error
                // E000A, so the client sees the specific reason.
                return validacao.DadosValidos
                         ? _ContinuarAposValidacoes(token, tokenUsuario, dbContext, obterDadosUsuario)
                         : new ResultadoOperacao<ValidarTokenUsuarioOutput>()
                         {
                             Resultado = null,
                             Status = StatusOperacao.ERRO,
                             Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacao.Mensagem } }) }
                         };
            }
            catch (Exception e)
            {
                // Any exception, including database errors, is turned into a ResultadoOperacao
                // instead of propagating to the caller.
                return ObterResultadoOperacaoParaExcecao<ValidarTokenUsuarioOutput>.Obter(e);
            }
        }

        // Função responsável por executar as validações
        public ResultadoValidacao<string> _ExecutarValidacoes(string token, TokenUsuario tokenUsuario, EnterpriseDBContext dbContext)
        {
            PipelineValidacoes<string> pipelineValidacoes = new(token);

            // A token with no Expiracao never expires. The check compares against local time
            // (DateTime.Now), so stored expirations must be in local time. Expiring exactly now
            // still counts as valid.
            var tokeUsuarioDataExpiracaoValida = (TokenUsuario t) => t == null ? false : !t.Expiracao.HasValue || t.Expiracao.Value >= DateTime.Now;
            var temTokenUsuario = (TokenUsuario t) => t == null ? false : true;

            // Only null and "" fail this check; a whitespace-only token passes and goes on to the
            // hash lookup.
            var validarDadosVazio = (string t) => string.IsNullOrEmpty(t) ? false : true;

            // Checks are registered in this order: empty token, token not found, token expired.
            // The pipeline's message comes from one of these texts.
            pipelineValidacoes
                .Adicionar((t) => validarDadosVazio(token), "Token é obrigatório.")

                .Adicionar((t) => temTokenUsuario(tokenUsuario),
                    "Token não encontrado.")

                .Adicionar((t) => tokeUsuarioDataExpiracaoValida(tokenUsuario),
                    "Token expirado.");


            return pipelineValidacoes.Executar();
        }

        /// <summary>
        /// Função responsável por retornar os dados do usuário após as validações
        /// </summary>
        /// <param name="token"></param>
        /// <param name="tokenUsuario"></param>
        /// <param name="dbContext"></param>
        /// <param name="obterDadosUsuario"></param>
        /// <returns></returns>
        private ResultadoOperacao<ValidarTokenUsuarioOutput> _ContinuarAposValidacoes(string token, TokenUsuario tokenUsuario, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
        {
            // Necessário encontrar a Oid da filial para poder retornar no enterprise web.
            var utilizacao = (from x in dbContext.Utilizacoes
                              join n in dbContext.Itens on x.ItemOid equals n.Oid
                              select new { x.UnidadeOid, n.Nome, x.FilialUtilizada, x.ItemOid })
                              .Where(x => x.UnidadeOid == 10449 && x.ItemOid == tokenUsuario.CodigoUsuario).FirstOrDefault();

            // Retorna erro caso algo tenha ido errado
            var retornarErro = () => tokenUsuario == null || utilizacao == null;

            // Obter nome da estação desta sessão do usuario
            var estacao = String.Empty;
            // Caso seja o app, obtém a estação a partir da sessão. Caso contrário, obtém o IP.
            if (!retornarErro())
            {
                ObterDadosDoTokenUsuario obterNomeEstacao = new();
                TokenUsuarioDados est = obterNomeEstacao.Executar(tokenUsuario.Hash);
                // The IP from the token data is the default station. It is replaced only for
                // sessions above 7 when a stored name is found.
                estacao = est.Ip;

                // Versões do Enterprise 7.28p2 em diante guardam o nome da estação.
                if (tokenUsuario.SessaoAplicativo > 7) estacao = _ObterNomeEstacao((tokenUsuario.SessaoAplicativo, dbContext)) ?? est.Ip;
            }

            // When either the token or the usage record is missing, the result is null with status
            // ERRO and the generic error E0000.
            return new ResultadoOperacao<ValidarTokenUsuarioOutput>()
            {
                Resultado = retornarErro()
                            ? null
                            : new ValidarTokenUsuarioOutput
                            {
                                OidUsuario = utilizacao.ItemOid,
                                Nome = utilizacao.Nome,
                                OidFilial = utilizacao.FilialUtilizada.Oid,
                                OidEmpresa = utilizacao.FilialUtilizada.EmpresaOid,
                                CodigoFilial = utilizacao.FilialUtilizada.CodigoFilial,
                                Estacao = estacao
                            },
                Status = retornarErro() ? StatusOperacao.ERRO : StatusOperacao.SUCESSO,
                Erro = retornarErro() ? new ErroSistema { CodigoErro = "E0000", Mensagem = new ObterMensagemErro().Executar("E0000", new() { { "%detalhes", "Ocorreu um erro" } }) } : null
            };
        }

        // Obtém token
        private TokenUsuario _ObterToken(string token, EnterpriseDBContext dbContext) => dbContext.TokenUsuario.AsNoTracking().Where(t => t.Hash == token).FirstOrDefault();

        // Memoize nome estacao
        private Func<(int idSessao, EnterpriseDBContext dbContext), string?> _ObterNomeEstacao = new MemoizeOneArgument<(int idSessao, EnterpriseDBContext dbContext), string>((input) =>
        {
            // The Oid > 7 filter repeats the caller's condition, so session ids of 7 or less
            // always yield null here.
            var sessaoAplicativo = input.dbContext.SessoesAplicativo.AsNoTracking().Where(x => x.Oid > 7 && x.Oid == input.idSessao).FirstOrDefault();
            // Returning null lets the caller fall back to the IP.
            if (sessaoAplicativo == null) return null;
            // A whitespace-only name trims to "", not null, so it replaces the IP instead of
            // triggering the fallback.
            return sessaoAplicativo.Estacao?.Trim();
        }).Memoize();
    }

    /// <summary>
    /// Retorno de ValidaTokenUsuario
    /// </summary>
    [SwaggerSchema("Dados do token.")]
    public record ValidarTokenUsuarioOutput
    {
        /// <summary>
        /// Oid do usuario logado 
        /// </summary>
        [SwaggerSchema("Oid do usuario logado.")]
        public int? OidUsuario { get; set; }

        /// <summary>
        /// Nome do usuario logado
        /// </summary>
        [SwaggerSchema("Nome do usuario logado.")]
        public string? Nome { get; set; }

        /// <summary>
        /// Oid da Filial Logada
        /// </summary>
        [SwaggerSchema("Oid da filial logada.")]
        public int? OidFilial { get; set; }

        /// <summary>
        /// Oid da Empresa Logada
        /// </summary>
        [SwaggerSchema("Oid da empresa logada.")]
        public int? OidEmpresa { get; set; }

        /// <summary>
        /// Código da Filial Logada
        /// </summary>
        [SwaggerSchema("Oid da filial logada.")]
        public string? CodigoFilial { get; set; }

        /// <summary>
        /// Estacao do usuário logado
        /// </summary>
        [SwaggerSchema("Estacao do usuário logado.")]
        public string? Estacao { get; set; }

        /// <summary>
        /// Filial do usuário logado
        /// </summary>
        [SwaggerSchema("Filial do usuário logado.")]
        public string? Filial { get; set; }
    }
}
