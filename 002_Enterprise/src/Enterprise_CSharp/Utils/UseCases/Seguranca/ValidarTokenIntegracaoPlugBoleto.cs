/*
 * Validates an encrypted PlugBoleto integration token and returns its decoded contents. Executar
 * calls _ExecutarValidacoes, which decrypts the token with AES-GCM, deserializes it from JSON and
 * then runs an ordered pipeline of checks against the configured API key and the database. A
 * failed check becomes an E000A error carrying that check's message, success wraps the decoded
 * data, and exceptions are turned into a result by the shared helper.
 */
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.Models;
using Enterprise.Logging;
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using Enterprise.UseCases.Seguranca.Contratos;
using Enterprise.Utils;

namespace Enterprise.UseCases.Seguranca
{
    public class ValidarTokenIntegracaoPlugBoleto
    {
        /// <summary>
        /// The environment value is itself encrypted; it is decrypted with
        /// AppKeys.AesKeyPlugBoletoApiKey before being compared with the token's ApiKey in check
        /// E0005.
        /// </summary>
        private readonly string apiKeyIntegracaoTecnoSpeed = Env._("API_KEY_INTEGRACAO_TECNOSPEED");

        public ResultadoOperacao<DadosTokenIntegracaoPlugBoleto> Executar(string token, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacoes = _ExecutarValidacoes(token, dbContext);

                // The pipeline message, one of the E0001–E0009 texts, is substituted for %mensagem
                // in the E000A template.
                if(!resultadoValidacoes.DadosValidos) return new ResultadoOperacao<DadosTokenIntegracaoPlugBoleto>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new()
                        {
                            { "%mensagem", resultadoValidacoes.Mensagem }
                        })
                    }
                };

                var resultado = _ContinuarAposValidacoes(resultadoValidacoes.Dados);

                return resultado;
            }
            catch (Exception ex)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<DadosTokenIntegracaoPlugBoleto>.Obter(ex);
            }
        }

        private ResultadoOperacao<DadosTokenIntegracaoPlugBoleto> _ContinuarAposValidacoes(DadosTokenIntegracaoPlugBoleto dados)
        {
            return new ResultadoOperacao<DadosTokenIntegracaoPlugBoleto>
            {
                Resultado = dados,
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
        }

        readonly Log log = new Log(nameof(ValidarTokenIntegracaoPlugBoleto));

        /// <summary>
        /// Finds the bank's stored webhook token, which is the Aditivo whose DadoAdicionalOid is
        /// TOKEN_WEBHOOK_TECNOSPEED and whose ItemOid is the bank's Oid, or null when none exists;
        /// the lookup is wrapped with Memoize and keyed on both the Oid and the context.
        /// </summary>
        Func<(int oidPessoaBancaria, EnterpriseDBContext dbContext), Aditivo> _ObterTokenLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico = new MemoizeOneArgument<(int oidPessoaBancaria, EnterpriseDBContext dbContext), Aditivo>((input) =>
        {
            return input.dbContext.Aditivos
                .Where(a => a.DadoAdicionalOid == Enterprise.Oids.Oid.DadoAdicional.TOKEN_WEBHOOK_TECNOSPEED && a.ItemOid == input.oidPessoaBancaria)
                .FirstOrDefault();
        }).Memoize();

        public ResultadoValidacao<DadosTokenIntegracaoPlugBoleto> _ExecutarValidacoes(string token, EnterpriseDBContext dbContext)
        {
            // The token is decrypted before the pipeline is built so that the checks can read its
            // fields; a null here means decryption or parsing failed, and check E0002 reports it.
            DadosTokenIntegracaoPlugBoleto dadosToken = _DescriptografarToken(token);

            // Checks are added in this order, each with its own code: a non-empty token, a decoded
            // payload, a configured and matching API key, an OidPessoaBancaria above 7 that exists
            // in PessoasBancarias, a present Usuario, and finally the raw token string equal to
            // the one stored for that bank. When no stored Aditivo exists, the ?. yields null and
            // that last comparison fails.
            var resultado = new PipelineValidacoes<DadosTokenIntegracaoPlugBoleto>(dadosToken)
            .Adicionar(
                _ => !string.IsNullOrEmpty(token),
                _ => "Token inválido (COD: E0001).")
            .Adicionar(
                _ => dadosToken != null,
                _ => "Token inválido (COD: E0002).")
            .Adicionar(
                _ => !string.IsNullOrEmpty(apiKeyIntegracaoTecnoSpeed),
                _ => "Token inválido (COD: E0003).")
            .Adicionar(
                _ => !string.IsNullOrEmpty(dadosToken.ApiKey),
                _ => "Token inválido (COD: E0004).")
            .Adicionar(
                _ => dadosToken.ApiKey == System.Text.Encoding.UTF8.GetString(AesGcmCrypto.Decrypt(apiKeyIntegracaoTecnoSpeed, AppKeys.AesKeyPlugBoletoApiKey)),
                _ => "Token inválido (COD: E0005).")
            .Adicionar(
                _ => dadosToken.OidPessoaBancaria > 7,
                _ => "Token inválido (COD: E0006).")
            .Adicionar(
                _ => dbContext.PessoasBancarias.Any(p => p.Oid == dadosToken.OidPessoaBancaria),
                _ => "Token inválido (COD: E0007).")
            .Adicionar(
                _ => dadosToken.Usuario != null,
                _ => "Token inválido (COD: E0008).")
            .Adicionar(
                _ => _ObterTokenLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico((dadosToken.OidPessoaBancaria, dbContext))?.ValorTextoLongo == token,
                _ => "Token inválido (COD: E0009).")
            .Executar();

            return resultado;

        }

        private DadosTokenIntegracaoPlugBoleto _DescriptografarToken(string token)
        {
            // Any failure in decryption, UTF-8 decoding or JSON parsing is logged with its stack
            // trace and turned into null rather than thrown. Executar therefore reports it as a
            // validation error and not through the exception path.
            try
            {
                var tokenDecrypted = AesGcmCrypto.Decrypt(token, AppKeys.AesKeyTokenPlugBoleto);

                var tokenString = Encoding.UTF8.GetString(tokenDecrypted);

                return JsonSerializer.Deserialize<DadosTokenIntegracaoPlugBoleto>(tokenString);
            }
            catch (Exception ex)
            {
                log.Error($"Erro ao descriptografar token: {ex.Message} | {ex.StackTrace}");
                return null;
            }
        }
    }
}
