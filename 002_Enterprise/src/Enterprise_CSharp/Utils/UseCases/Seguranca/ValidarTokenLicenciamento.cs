/*
 * Checks whether a licensing session token is still valid by looking it up in web.TokenUsuario.
 * Executar opens a transaction on the supplied context and runs _ExecutarValidacoes, which checks
 * only the session-timeout environment setting. On success it calls _ContinuarAposValidacoes,
 * commits and returns; on an exception it rolls back and converts the exception with the shared
 * helper. An unknown or expired token is not an error: it comes back as SUCESSO with TokenValido
 * false.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.UseCases.Seguranca.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Linq;

namespace Enterprise.UseCases.Seguranca
{
    public class ValidarTokenLicenciamento
    {
        public record ValidarTokenLicenciamentoInput
        {
            public string Token { get; set; }
        }
        public record ListarSessoesOutput
        {
            public bool TokenValido { get; set; }
        }

        public ResultadoOperacao<ListarSessoesOutput> Executar(
            ValidarTokenLicenciamentoInput dados,
            EnterpriseDBContext _dbContext,
            ITransactionContext _transactionContext
        )
        {
            try
            {
                // The transaction is begun before any query so that the Commit and Rollback below
                // act on it.
                _transactionContext.BeginTransaction(_dbContext);

                var resultadoValidacoes = _ExecutarValidacoes(dados, _dbContext);

                if (!resultadoValidacoes.DadosValidos) return new()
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

                var resultado = _ContinuarAposValidacoes(dados, _dbContext);

                _transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                _transactionContext.Rollback();

                return Utils.ObterResultadoOperacaoParaExcecao<ListarSessoesOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<ValidarTokenLicenciamentoInput> _ExecutarValidacoes(ValidarTokenLicenciamentoInput dados, EnterpriseDBContext dbContext)
        {
            var resultado = new PipelineValidacoes<ValidarTokenLicenciamentoInput>(dados)
            .Adicionar(
                a =>
                {
                    // In the DLL runtime environment the timeout setting is not required, and the
                    // check passes.
                    if (ObterAmbienteDeExecucao._() == Ambiente.DLL)
                    {
                        return true;
                    }

                    // Outside DLL the value must be a positive integer: "1800" passes, while an
                    // empty value, "abc", "0" or "-5" fail.
                    var valor = Env._("LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS");

                    if (string.IsNullOrWhiteSpace(valor))
                    {
                        return false;
                    }

                    if (!int.TryParse(valor, out int timeout))
                    {
                        return false;
                    }

                    return timeout > 0;
                },
                _ => $"A variável de ambiente 'LICENCIAMENTO_TIMEOUT_SESSAO_SEGUNDOS' é obrigatória e deve ser um inteiro maior que zero."
            )
            .Executar();

            return resultado;
        }
        public ResultadoOperacao<ListarSessoesOutput> _ContinuarAposValidacoes(ValidarTokenLicenciamentoInput dados, EnterpriseDBContext dbContext)
        {
            // Single quotes in the token are doubled so that it stays inside the SQL string
            // literal, and a null token yields an empty literal. Among matching rows that have a
            // session, the one with the highest Codigo is taken.
            string sql = $@"
                SELECT TOP 1 Codigo, Hash, SessaoAplicativo, Expiracao
                FROM web.TokenUsuario
                WHERE Hash = '{dados.Token?.Replace("'", "''")}'
                  AND SessaoAplicativo IS NOT NULL
                ORDER BY Codigo DESC
            ";

            var resultado = ExecutarSQL.DictAsObject(sql, dbContext, null)
                .Select(row => new
                {
                    Codigo = GetIntValue(row, "Codigo"),
                    Hash = GetStringValue(row, "Hash"),
                    SessaoAplicativo = GetIntValue(row, "SessaoAplicativo"),
                    Expiracao = GetDateTimeValue(row, "Expiracao"),
                })
                .FirstOrDefault();

            // The token is valid only when a row was found, the row has an expiration, and that
            // expiration is later than the local current time; for example, an Expiracao one
            // minute ago falls through to TokenValido false.
            if (resultado is not null)
            {
                if (resultado.Expiracao.HasValue)
                {
                    if (resultado.Expiracao.Value > System.DateTime.Now)
                    {
                        return new ResultadoOperacao<ListarSessoesOutput>
                        {
                            Status = StatusOperacao.SUCESSO,
                            Resultado = new ListarSessoesOutput { TokenValido = true },
                            Erro = null
                        };
                    }
                }
            }

            return new ResultadoOperacao<ListarSessoesOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new ListarSessoesOutput { TokenValido = false },
                Erro = null
            };
        }

        /// <summary>
        /// Missing or null columns become an empty string; other values are converted with ToString
        /// and trimmed.
        /// </summary>
        private static string GetStringValue(System.Collections.Generic.Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return "";
            return row[key].ToString()?.Trim() ?? "";
        }

        /// <summary>
        /// Missing or null columns become 0; other values go through Convert.ToInt32.
        /// </summary>
        private static int GetIntValue(System.Collections.Generic.Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToInt32(row[key]);
        }

        /// <summary>
        /// A missing key, null and DBNull are all treated as no date. A DateTime is returned as is,
        /// anything else is parsed from its string form with current-culture rules, and text that
        /// does not parse also gives null.
        /// </summary>
        private static DateTime? GetDateTimeValue(System.Collections.Generic.Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null || row[key] == DBNull.Value)
                return null;

            if (row[key] is DateTime dateTime)
                return dateTime;

            if (DateTime.TryParse(row[key].ToString(), out var parsedDateTime))
                return parsedDateTime;

            return null;
        }
    }
}
