using System;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Net;
using System.Linq;
using Enterprise.UseCases.ColetaPrecos;

namespace Enterprise.UseCases.ColetaPrecos
{
	/// <summary>
	/// Checks an external collection link. It must match exactly one message, and if that message
	/// has a Validade, that date must not have passed.
	/// </summary>
	public class ValidarLinkColetaPrecos
	{
        /// <summary>
        ///     Validar se o link da coleta de preço está válido.
        /// </summary>
        /// <param name="IdentificadorAcessoExterno">Url de acesso.</param>
        /// <param name="dbContext">Contexto do banco.</param>
        /// <returns>true (sucesso), false (erro), (status erro) mensagem de erro.</returns>
        public ResultadoOperacao<bool> Executar(string IdentificadorAcessoExterno, EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoValidacao<string> validacao = _ExecutarValidacoes(IdentificadorAcessoExterno, dbContext);
                if (!validacao.DadosValidos)
                {
                    // Validation failures return false with code E000C, and the failing rule's
                    // text fills %mensagem.
                    return new ResultadoOperacao<bool>
                    {
                        Resultado = false,
                        Status    = StatusOperacao.ERRO,
                        Erro      = new ErroSistema { CodigoErro = "E000C", Mensagem = new ObterMensagemErro().Executar("E000C", new() { { "%mensagem", validacao.Mensagem } }) },
                    };
                }

                return _ContinuarAposValidacoes();
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed result instead of propagating. This includes
                // SingleOrDefault finding duplicate identifiers.
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        /// <summary>
        ///     Fazer todas as validações necessárias.
        /// </summary>
        /// <param name="input">Url</param>
        /// <param name="dbContext">Contexto de gravação.</param>
        /// <returns>Valor de retorno do usecase (true) onde validou tudo como sucesso, (false) se houver alguma validação faltante, (erro de sistema onde contém o motivo).</returns>
        public ResultadoValidacao<string> _ExecutarValidacoes(string input, EnterpriseDBContext dbContext)
        {
            var id = _PegarSomenteIdNaUrl(input);

            var historicoRecado = _ObterDadosHistoricoRecado((id, dbContext));

            // Formatted up front with ?. so that a missing record yields null here instead of
            // throwing. The value only feeds the expiry message.
            string strValidadeFormatada = historicoRecado?.Validade?.ToString("dd/MM/yyyy HH:mm:ss");
            // Keep the existence check ahead of the expiry check, whose predicate reads
            // historicoRecado.Validade. A null Validade never expires. Otherwise it must be
            // strictly later than the database clock.
            return new PipelineValidacoes<string>(input)

                // Verificar se existe o link.
                .Adicionar(_ => historicoRecado != null, $"coleta não encontrada [{input}].")

                // Verificar se o prazo expirou
                .Adicionar(_ => historicoRecado.Validade == null || historicoRecado.Validade > new ObterDataHoraBD().Executar(dbContext), $"o prazo para preenchimento da coleta expirou {strValidadeFormatada}.")

                .Executar();
        }

        private ResultadoOperacao<bool> _ContinuarAposValidacoes()
        {
            return new ResultadoOperacao<bool>
            {
                Status    = StatusOperacao.SUCESSO,
                Resultado = true,
                Erro      = null
            };
        }

        private string _PegarSomenteIdNaUrl(string url)
        {
            string urlDecode          = WebUtility.UrlDecode(url);
            // Decoding happens before splitting, so an encoded slash also splits: "x/ab%2Fcd"
            // gives "cd". A trailing slash gives an empty id.
            string primeiroCaminhoUrl = urlDecode.Split("/").Last();
            return primeiroCaminhoUrl;
        }

        /// <summary>
        /// Cacheia os históricos de recado em memória.
        /// </summary>
        private readonly Func<(string, EnterpriseDBContext), HistoricoRecado> _ObterDadosHistoricoRecado = new MemoizeOneArgument<(string, EnterpriseDBContext), HistoricoRecado>((input) =>
        {
            // Returns null when no message has this identifier and throws when more than one does.
            var valores = input.Item2.HistoricoRecado
            .Where(x => x.IdentificadorAcessoExterno == input.Item1)
            .SingleOrDefault();
            return valores;
        }).Memoize();
    }
}
