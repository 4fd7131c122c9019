/*
 * Returns one tax rate for a tax name, an OidOperacao value and an outgoing-movement flag.
 * Executar first runs a validation that only rejects a blank Imposto. The name is then mapped to a
 * fixed numeric id, and MovSaida picks one of two situation ids. A parameterized query on
 * TAXAFAIXA reads the Formula text, strips '%' and parses it as a decimal. Failures come back as a
 * ResultadoOperacao with ERRO status instead of as exceptions.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public class ObterAliquotaDosImpostos
    {
        /// <summary>
        /// Validation runs before the lookup. Any exception thrown in either step, including SQL
        /// errors, is turned into a result by the catch below, so callers never see it thrown.
        /// </summary>
        public ResultadoOperacao<ObterAliquotaDosImpostosOutput> Executar(ObterAliquotaDosImpostosInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoValidacao<ObterAliquotaDosImpostosInput> resultadoValidacao = _ExecutarValidacoes(input, dbContext);
                if (resultadoValidacao.DadosValidos)
                {
                    return _ContinuarAposValidacoes(input, dbContext);
                }
                else
                {
                    // A validation failure uses error code CTI0132, with the pipeline's message
                    // placed into the %mensagem slot.
                    return new ResultadoOperacao<ObterAliquotaDosImpostosOutput>()
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "CTI0132",
                            Mensagem = new Erros.ObterMensagemErro().Executar("CTI0132", new Dictionary<string, string>()
                    {
                        { "%mensagem", resultadoValidacao.Mensagem },
                    })
                        }
                    };
                }
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<ObterAliquotaDosImpostosOutput>.Obter(e);
            }
        }

        /// <summary>
        /// Public, so it can be called on its own. It only checks that Imposto is not null, empty
        /// or whitespace. OidOperacao and MovSaida are not checked, and unknown tax names pass here
        /// and are rejected later by the switch.
        /// </summary>
        public ResultadoValidacao<ObterAliquotaDosImpostosInput> _ExecutarValidacoes(ObterAliquotaDosImpostosInput input, EnterpriseDBContext dbContext)
        {
            var resultadoValidacao = new PipelineValidacoes<ObterAliquotaDosImpostosInput>(input)
                //Validação do "Imposto"
                .Adicionar(p => !string.IsNullOrWhiteSpace(input.Imposto),
                "Imposto inválido. A descrição não pode ser vazia.")

                .Executar();

            return resultadoValidacao;
        }

        private ResultadoOperacao<ObterAliquotaDosImpostosOutput> _ContinuarAposValidacoes(ObterAliquotaDosImpostosInput input, EnterpriseDBContext dbContext)
        {
            // A partir do nome do imposto tras o OID
            int oidIMposto = 0;
            // The match is exact and case-sensitive: "pis" or "PIS " falls through to the default
            // branch.
            switch (input.Imposto)
            {
                case "IR RETIDO":
                    oidIMposto = 22004;
                    break;
                case "IR":
                    oidIMposto = 10525;
                    break;
                case "PIS":
                    oidIMposto = 19944;
                    break;
                case "COFINS":
                    oidIMposto = 19945;
                    break;
                case "CSLL":
                    oidIMposto = 26378;
                    break;
                case "INSS":
                    oidIMposto = 15014;
                    break;
                case "ISS":
                    oidIMposto = 10516;
                    break;
                // An unrecognised name returns the same CTI0132 code as a validation failure, with
                // a fixed message, and no query runs.
                default:
                    return new ResultadoOperacao<ObterAliquotaDosImpostosOutput>()
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "CTI0132",
                            Mensagem = new Erros.ObterMensagemErro().Executar("CTI0132", new Dictionary<string, string>()
                            {
                                { "%mensagem", "Imposto inválido." },
                            })
                        }
                    };
            }
            // A partir do movimento de saída ou não escolhe o OID da situação
            var oidSituacaoItem = input.MovSaida ? 10510 : 10503;

            // The query runs on its own SqlConnection built from the context's connection string,
            // not on the context's connection. The using declarations dispose the reader, command
            // and connection when the method returns.
            using var conn = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString);
            conn.Open();

            var sql = "SELECT Formula FROM TAXAFAIXA WHERE rInstituicao = @rInstituicao AND rTaxa = @rTaxa AND rSituacao = @rSituacao";

            using var command = new SqlCommand(sql, conn);
            // Values are passed as parameters, not put into the SQL text. AddWithValue takes the
            // SQL types from the int values given.
            command.Parameters.AddWithValue("@rInstituicao", input.OidOperacao);
            command.Parameters.AddWithValue("@rTaxa", oidIMposto);
            command.Parameters.AddWithValue("@rSituacao", oidSituacaoItem);
            using var reader = command.ExecuteReader();

            decimal aliq = 0;
            // Only the first matching row is read, and any further rows are ignored. If no row
            // matches, aliq stays 0 and the result is still SUCESSO.
            if (reader.HasRows)
            {
                reader.Read();
                string stringvalue = reader["Formula"]?.ToString() ?? "" ;
                // Swapping '%' for a space lets a value like "9.25%" become "9.25 ". That parses
                // to 9.25 because trailing whitespace is allowed, but the decimal separator
                // follows the current culture.
                stringvalue = stringvalue.Replace('%', ' ');
                // If parsing fails, for example on a NULL or non-numeric Formula, aliq is set to 0
                // and success is still returned.
                decimal.TryParse(stringvalue, out aliq);
            }
            return new ResultadoOperacao<ObterAliquotaDosImpostosOutput>()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new ObterAliquotaDosImpostosOutput()
                {
                    Aliquota = aliq,
                }
            };
        }
    }
}
