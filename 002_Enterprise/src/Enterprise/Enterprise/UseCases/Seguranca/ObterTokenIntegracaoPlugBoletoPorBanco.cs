/*
 * Returns the stored TecnoSpeed liquidation token for a bank record (PessoaBancaria) after a chain
 * of checks. Executar runs _ExecutarValidacoes first and reaches _ContinuarAposValidacoes only
 * when they pass; otherwise it builds an E000A error, and any exception becomes an error result.
 * Validation and output read Aditivos through the same two memoized lookups keyed by bank oid and
 * context. The token is AES-GCM ciphertext holding JSON whose user oid must match the logged-in
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using Enterprise.Exceptions;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Seguranca.Contratos;

namespace Enterprise.UseCases.Seguranca
{
    using RetornoOperacao = ResultadoOperacao<Enterprise.UseCases.Seguranca.Contratos.TokenIntegracaoPlugBoletoOutput>;
    using RetornoValidacao = Enterprise.Validacoes.ResultadoValidacao<Enterprise.UseCases.Seguranca.Contratos.TokenIntegracaoPlugBoletoInput>;

    public class ObterTokenIntegracaoPlugBoletoPorBanco
    {
        /// <summary>
        /// Encrypted form of the integration API key, read once per instance through Env._; it is
        /// decrypted during validation, and an empty value fails the first check.
        /// </summary>
        private readonly string apiKeyIntegracaoTecnoSpeed = Env._("API_KEY_INTEGRACAO_TECNOSPEED");


        public RetornoOperacao Executar(TokenIntegracaoPlugBoletoInput dados, Web.UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            try
            {
                // Validation comes before building the output, so a failing request never returns
                // token data.
                RetornoValidacao validacao = _ExecutarValidacoes(dados, usuario, dbContext);

                // On failure, the pipeline's message replaces the %mensagem placeholder of the
                // E000A text and Resultado stays null.
                RetornoOperacao retorno = validacao.DadosValidos
                    ? _ContinuarAposValidacoes(dados, dbContext)
                    : new RetornoOperacao
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
                        }
                    };

                return retorno;
            }
            catch (Exception ex)
            {
                // Exceptions, including the wrapped one from _DescriptografarToken, become an
                // error result instead of reaching the caller.
                return ObterResultadoOperacaoParaExcecao<TokenIntegracaoPlugBoletoOutput>.Obter(ex);
            }
        }


        /// <summary>
        /// True only when the bank's UTILIZA_LIQUIDACAO_AUTOMATICA_TECNOSPEED Aditivo exists and
        /// its ValorTexto is exactly "S"; a missing row yields null, which compares unequal and
        /// gives false. Item1 is the bank oid, Item2 the context.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), bool> _UtilizaLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico = new MemoizeOneArgument<(int, EnterpriseDBContext), bool>(
            input => input.Item2.Aditivos.Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.UTILIZA_LIQUIDACAO_AUTOMATICA_TECNOSPEED && a.ItemOid == input.Item1).FirstOrDefault()?.ValorTexto == "S"
        ).Memoize();


        /// <summary>
        /// Returns the bank's TOKEN_WEBHOOK_TECNOSPEED Aditivo or null; callers read its
        /// ValorTextoLongo, the encrypted token text.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), Aditivo> _ObterTokenLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico = new MemoizeOneArgument<(int, EnterpriseDBContext), Aditivo>(
            input => input.Item2.Aditivos.Where(a => a.DadoAdicionalOid == Oid.DadoAdicional.TOKEN_WEBHOOK_TECNOSPEED && a.ItemOid == input.Item1).FirstOrDefault()
        ).Memoize();


        private RetornoOperacao _ContinuarAposValidacoes(TokenIntegracaoPlugBoletoInput dados, EnterpriseDBContext dbContext)
        {
            // The token goes out still encrypted; the null-conditional covers a missing row,
            // though validation already required non-blank text.
            RetornoOperacao retorno = new RetornoOperacao
            {
                Resultado = new TokenIntegracaoPlugBoletoOutput
                {
                    Token = _ObterTokenLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico((dados.OidPessoaBancaria, dbContext))?.ValorTextoLongo
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

            return retorno;
        }


        /// <summary>
        /// Rules are registered in this order: configured key, supplied key, key match, oid range,
        /// bank existence, feature flag, token presence, user binding; each pairs a predicate with
        /// its failure message.
        /// </summary>
        public RetornoValidacao _ExecutarValidacoes(TokenIntegracaoPlugBoletoInput dados, Web.UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<TokenIntegracaoPlugBoletoInput>(dados)
                .Adicionar(
                    _ => !string.IsNullOrEmpty(apiKeyIntegracaoTecnoSpeed),
                    _ => "ApiKey Integração TecnoSpeed não configurada (Atualizador de Versão).",
                    null)
                .Adicionar(
                    _ => !string.IsNullOrEmpty(dados.ApiKey),
                    _ => "É obrigatório informar a ApiKey.",
                    null)
                .Adicionar(
                    _ => dados.ApiKey == Encoding.UTF8.GetString(AesGcmCrypto.Decrypt(apiKeyIntegracaoTecnoSpeed, AppKeys.AesKeyPlugBoletoApiKey)),
                    _ => "ApiKey inválida.",
                    null)
                .Adicionar(
                    _ => dados.OidPessoaBancaria > 7, // este oid indica que se trata de um registro de PessoaBancaria
                    _ => "OidPessoaBancaria inválido.",
                    null)
                .Adicionar(
                    _ => dbContext.PessoasBancarias.Any(p => p.Oid == dados.OidPessoaBancaria),
                    _ => "OidPessoaBancaria inválido.",
                    null)
                .Adicionar(
                    _ => _UtilizaLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico((dados.OidPessoaBancaria, dbContext)),
                    _ => "Parâmetro 'Utiliza liquidação automática Tecnospeed' não está habilitado para o banco informado.",
                    null)
                .Adicionar(
                    _ => !string.IsNullOrWhiteSpace(_ObterTokenLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico((dados.OidPessoaBancaria, dbContext))?.ValorTextoLongo),
                    _ => "Não existe um token gerado para o banco informado ('Token que será utilizado na liquidação de boletos através da API Enterprise.'). É necessário gerá-lo antes de continuar.",
                    null)
                .Adicionar(
                    _ => _ValidarUsuarioVinculadoAoToken(dados, usuario, dbContext),
                    _ => "Usuário logado não está vinculado ao token.",
                    null
                    )
                .Executar();
        }


        /// <summary>
        /// Decrypts the bank's stored token and compares the user oid inside it with the logged-in
        /// user; null token text gives false.
        /// </summary>
        private bool _ValidarUsuarioVinculadoAoToken(TokenIntegracaoPlugBoletoInput dados, Web.UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            string token = _ObterTokenLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico((dados.OidPessoaBancaria, dbContext)).ValorTextoLongo;
            if (token is not null)
            {
                return _DescriptografarToken(token).Usuario.OidUsuario == usuario.OidUsuario;
            }

            return false;
        }


        /// <summary>
        /// Decrypts with AesKeyTokenPlugBoleto, decodes UTF-8 and deserializes JSON into
        /// DadosTokenIntegracaoPlugBoleto; any failure in these steps is rethrown wrapped, keeping
        /// the original as the inner exception.
        /// </summary>
        private DadosTokenIntegracaoPlugBoleto _DescriptografarToken(string token)
        {
            // Descriptografar o token
            try
            {
                byte[] dadosDescriptografados = AesGcmCrypto.Decrypt(token, AppKeys.AesKeyTokenPlugBoleto);
                string json = Encoding.UTF8.GetString(dadosDescriptografados);
                DadosTokenIntegracaoPlugBoleto retorno = JsonSerializer.Deserialize<DadosTokenIntegracaoPlugBoleto>(json);

                return retorno;
            }
            catch (Exception exc)
            {
                throw new Exception("Erro ao descriptografar token", exc);
            }
        }
    }
}
