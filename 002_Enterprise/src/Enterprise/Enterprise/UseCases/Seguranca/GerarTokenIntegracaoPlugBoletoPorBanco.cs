/*
 * Issues an encrypted integration token for one banking entity and stores it as an Aditivo row
 * linked to that entity. Executar opens a transaction, runs the validation pipeline, and builds
 * the token only when every rule passes; a failed validation becomes an E000A error result, and an
 * exception rolls back. The token is the JSON of the bank oid, the supplied ApiKey and the logged
 * user, encrypted with AES-GCM. Two memoized lookups keyed by (oid, context) are shared between
 * validation and generation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Seguranca.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Text.Json;
using Enterprise.Web;

namespace Enterprise.UseCases.Seguranca
{
    public class GerarTokenIntegracaoPlugBoletoPorBanco
    {
        public ResultadoOperacao<TokenIntegracaoPlugBoletoOutput>
            Executar(TokenIntegracaoPlugBoletoInput dados, UsuarioLogado usuario, EnterpriseDBContext dbContext,
                ITransactionContext transactionContext)
        {
            try
            {
                // The transaction starts before validation because several rules query dbContext.
                transactionContext.BeginTransaction(dbContext);
                var validacoesResumo = _ExecutarValidacoes(dados, dbContext);
                ResultadoOperacao<TokenIntegracaoPlugBoletoOutput> resultadoOperacao;
                if (validacoesResumo.DadosValidos)
                {
                    resultadoOperacao = _ContinuarAposValidacoes(dados, usuario, dbContext);
                }
                else
                {
                    resultadoOperacao = new ResultadoOperacao<TokenIntegracaoPlugBoletoOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A",
                                new Dictionary<string, string>
                                {
                                    { "%mensagem", validacoesResumo.Mensagem }
                                })
                        }
                    };
                }

                // Commit runs on both the success and the validation-failure path; the failure
                // path makes no writes in this class.
                transactionContext.Commit();
                return resultadoOperacao;
            }
            catch (Exception e)
            {
                // Exceptions from validation or saving are undone and turned into an error result,
                // so callers get a ResultadoOperacao instead of an exception.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<TokenIntegracaoPlugBoletoOutput>.Obter(e);
            }
        }

        private ResultadoOperacao<TokenIntegracaoPlugBoletoOutput>
            _ContinuarAposValidacoes(TokenIntegracaoPlugBoletoInput dados, UsuarioLogado usuario,
                EnterpriseDBContext dbContext)
        {
            return new ResultadoOperacao<TokenIntegracaoPlugBoletoOutput>
            {
                Resultado = new TokenIntegracaoPlugBoletoOutput
                {
                    Token = _GerarTokenIntegracaoPlugBoleto(dados, usuario, dbContext)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        private string _GerarTokenIntegracaoPlugBoleto(TokenIntegracaoPlugBoletoInput dados, UsuarioLogado usuario,
            EnterpriseDBContext dbContext)
        {
            var dadosTokenIntegracaoPlugBoleto = new DadosTokenIntegracaoPlugBoleto
            {
                OidPessoaBancaria = dados.OidPessoaBancaria,
                ApiKey = dados.ApiKey,
                Usuario = usuario
            };

            // The whole UsuarioLogado is serialized into the payload along with the bank oid and
            // ApiKey.
            string jsonString = JsonSerializer.Serialize(dadosTokenIntegracaoPlugBoleto);
            string tokenEncriptado = AesGcmCrypto.Encrypt(Encoding.UTF8.GetBytes(jsonString),
                AppKeys.AesKeyTokenPlugBoleto);
            // This is the same lookup the last validation rule used. Validation passes only if no
            // row exists or the row's ValorTextoLongo is blank, so here a row is either created or
            // its blank value is filled.
            var tokenExistente = _ObterTokenLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico(
                (dados.OidPessoaBancaria, dbContext));

            if (tokenExistente == null)
            {
                // A new row ties the token to the bank through ItemOid under the
                // TOKEN_WEBHOOK_TECNOSPEED data key.
                tokenExistente = new Aditivo
                {
                    Oid = new GerarOid().Executar<Aditivo>(dbContext),
                    DadoAdicionalOid = Enterprise.Oids.Oid.DadoAdicional.TOKEN_WEBHOOK_TECNOSPEED,
                    ItemOid = dados.OidPessoaBancaria
                };
            }

            // The stored value and the returned string are the same ciphertext.
            tokenExistente.ValorTextoLongo = tokenEncriptado;
            dbContext.SaveOrUpdateEntity(tokenExistente);
            return tokenEncriptado;
        }

        public ResultadoValidacao<TokenIntegracaoPlugBoletoInput> _ExecutarValidacoes(
            TokenIntegracaoPlugBoletoInput dados,
            EnterpriseDBContext dbContext)
        {
            // The rules check, in order: the configured key is non-empty, an ApiKey was given, and
            // that ApiKey equals the decrypted configured key. Next, the oid must be above 7 and
            // must exist in PessoasBancarias. Automatic settlement must be enabled for the bank,
            // and no non-blank token may already exist for it.
            return new PipelineValidacoes<TokenIntegracaoPlugBoletoInput>(dados)
                .Adicionar(_ => !string.IsNullOrEmpty(this.apiKeyIntegracaoTecnoSpeed),
                    _ => "ApiKey Integração TecnoSpeed não configurada (Atualizador de Versão).")
                .Adicionar(_ => !string.IsNullOrEmpty(dados.ApiKey), _ => "É obrigatório informar a ApiKey.")
                .Adicionar(
                    _ => dados.ApiKey ==
                         Encoding.UTF8.GetString(
                             AesGcmCrypto.Decrypt(this.apiKeyIntegracaoTecnoSpeed, AppKeys.AesKeyPlugBoletoApiKey)),
                    _ => "ApiKey inválida.")
                .Adicionar(_ => dados.OidPessoaBancaria > 7, _ => "OidPessoaBancaria inválido.")
                .Adicionar(_ => dbContext.PessoasBancarias.Any(p => p.Oid == dados.OidPessoaBancaria),
                    _ => "OidPessoaBancaria inválido.")
                .Adicionar(
                    _ => this._UtilizaLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico((dados.OidPessoaBancaria,
                        dbContext)),
                    _ =>
                        "Parâmetro 'Utiliza liquidação automática Tecnospeed' não está habilitado para o banco informado.")
                .Adicionar(_ => string.IsNullOrWhiteSpace(
                        this._ObterTokenLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico(
                            (dados.OidPessoaBancaria, dbContext))?.ValorTextoLongo),
                    _ =>
                        "Já existe um token gerado para o banco informado ('Token que será utilizado na liquidação de boletos através da API Enterprise.'). É necessário excluí-lo no MasterEn antes de continuar.")
                .Executar();
        }

        /// <summary>
        /// Read from the environment once per instance, when the object is constructed.
        /// </summary>
        private readonly string apiKeyIntegracaoTecnoSpeed =
            Utils.Env._("API_KEY_INTEGRACAO_TECNOSPEED");

        /// <summary>
        /// True only when the bank's UTILIZA_LIQUIDACAO_AUTOMATICA_TECNOSPEED row has ValorTexto
        /// exactly "S"; a missing row yields null and therefore false.
        /// </summary>
        private Func<(int oidPessoaBancaria, EnterpriseDBContext dbContext), bool>
            _UtilizaLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico
                = new MemoizeOneArgument
                    <(int oidPessoaBancaria, EnterpriseDBContext dbContext), bool>(input =>
                        input.dbContext.Aditivos.Where(a =>
                                a.DadoAdicionalOid == Enterprise.Oids.Oid.DadoAdicional
                                    .UTILIZA_LIQUIDACAO_AUTOMATICA_TECNOSPEED &&
                                a.ItemOid == input.oidPessoaBancaria).FirstOrDefault()?.ValorTexto ==
                        "S").Memoize();

        /// <summary>
        /// Returns the first token row for the bank, or null when there is none.
        /// </summary>
        private Func<(int oidPessoaBancaria, EnterpriseDBContext dbContext), Aditivo>
            _ObterTokenLiquidacaoAutomaticaBoletoTecnoSpeedParaBancoEspecifico
                = new MemoizeOneArgument
                    <(int oidPessoaBancaria, EnterpriseDBContext dbContext), Aditivo>(input =>
                        input.dbContext.Aditivos.Where(a =>
                            a.DadoAdicionalOid == Enterprise.Oids.Oid.DadoAdicional.TOKEN_WEBHOOK_TECNOSPEED &&
                            a.ItemOid == input.oidPessoaBancaria).FirstOrDefault()).Memoize();
    }
}
