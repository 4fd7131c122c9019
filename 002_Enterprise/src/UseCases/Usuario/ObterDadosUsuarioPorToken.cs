/*
 * Turns a token hash into user data. It looks up the stored token, then asks an IObterDadosUsuario
 * for name, company and branch. Executar validates the token and either continues or returns error
 * E000A with the validation message. Exceptions become results through
 * ObterResultadoOperacaoParaExcecao. The same dbContext goes to the delegated lookup, so both
 * reads share one context.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Usuario
{
    public class ObterDadosUsuarioPorToken : IObterDadosUsuarioPorToken
    {
        public ResultadoOperacao<ObterDadosUsuarioPorTokenOutput> Executar(
            string tokenUsuario,
            EnterpriseDBContext dbContext,
            IObterDadosUsuario obterDadosUsuario
        )
        {
            try
            {
                ResultadoValidacao<string> resultadoValidacoes = _ExecutarValidacoes(tokenUsuario);

                return resultadoValidacoes.DadosValidos
                    ? _ContinuarAposValidacoes(tokenUsuario, dbContext, obterDadosUsuario)
                    : new ResultadoOperacao<ObterDadosUsuarioPorTokenOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem =
                                new ObterMensagemErro().Executar("E000A",
                                    new() { { "%mensagem", resultadoValidacoes.Mensagem } })
                        }
                    };
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<ObterDadosUsuarioPorTokenOutput>.Obter(excecao);
            }
        }

        /// <summary>
        /// A null or empty token fails with the required-token message. A token of only whitespace
        /// passes and is then looked up like any other hash.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(string token)
        {
            return new PipelineValidacoes<string>(token).Adicionar(
                    _ => !string.IsNullOrEmpty(token),
                    "Token é obrigatório."
                )
                .Executar();
        }

        private ResultadoOperacao<ObterDadosUsuarioPorTokenOutput> _ContinuarAposValidacoes(
            string token, EnterpriseDBContext dbContext,
            IObterDadosUsuario obterDadosUsuario)
        {
            // The token must equal the stored Hash exactly. If several rows share it, the first
            // row returned is used.
            Models.TokenUsuario tokenUsuario = dbContext.TokenUsuario.Where(
                    t => t.Hash == token
                )
                .FirstOrDefault();

            // The delegated lookup runs only when the token exists. With ObterDadosUsuario,
            // failures come back as an ERRO result, not as an exception.
            ResultadoOperacao<ObterDadosUsuarioOutput> informacaoAdicionalUsuario =
                tokenUsuario == null
                    ? null
                    : obterDadosUsuario.Executar(tokenUsuario.CodigoUsuario,
                        dbContext);


            // Success depends only on finding the token. If the delegated lookup failed, for
            // example with E000C for a user with no default branch, the status is still SUCESSO.
            // Nome, OidEmpresa and OidFilial then come out null through the null-conditional
            // chains. A missing token gives the generic E0000 error with a fixed detail text.
            ResultadoOperacao<ObterDadosUsuarioPorTokenOutput> resultado = new()
            {
                Status = tokenUsuario != null
                    ? StatusOperacao.SUCESSO
                    : StatusOperacao.ERRO,
                Resultado = tokenUsuario != null
                    ? new ObterDadosUsuarioPorTokenOutput
                    {
                        OidUsuario = tokenUsuario.CodigoUsuario,
                        Nome = informacaoAdicionalUsuario?.Resultado?.Nome,
                        OidEmpresa = informacaoAdicionalUsuario?.Resultado?.OidEmpresa,
                        OidFilial = informacaoAdicionalUsuario?.Resultado?.OidFilial,
                    }
                    : null,
                Erro = tokenUsuario != null
                    ? null
                    : new ErroSistema
                    {
                        CodigoErro = "E0000",
                        Mensagem =
                            new ObterMensagemErro().Executar("E0000",
                                new() { { "%detalhes", "Ocorreu um erro" } })
                    }
            };

            return resultado;
        }
    }
}
