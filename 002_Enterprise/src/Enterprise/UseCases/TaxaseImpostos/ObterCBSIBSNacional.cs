/*
 * Fetches one ALIQUOTA_CBSIBS_NACIONAL row by id. The row gives the CBS, state IBS and municipal
 * IBS percentages, a validity window and last-update details. Executar swaps a null input for a
 * default one and runs three validation rules, then builds the result. The validation rules and
 * the result step all get the row through the _ObterImpostoNacional delegate, which wraps the
 * query in Utils.Memoize. Validation failures return code E000A, and exceptions are turned into
 * results.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Text;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public class ObterCBSIBS_Nacional
    {
        /// <summary>
        /// A null filtros becomes a default instance whose Id is 0. The first rule then fails with
        /// the ID message, so nothing throws on null.
        /// </summary>
        public ResultadoOperacao<ObterCBSIBS_NacionalOutput> Executar(ObterCBSIBS_NacionalInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                filtros = filtros ?? new ObterCBSIBS_NacionalInput();

                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);
                if (resultadoValidacao.DadosValidos)
                {
                    return _ContinuarAposValidacoes(filtros, dbContext);
                }
                else
                {
                    return new ResultadoOperacao<ObterCBSIBS_NacionalOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", resultadoValidacao.Mensagem },
                            })
                        }
                    };
                }
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<ObterCBSIBS_NacionalOutput>.Obter(e);
            }
        }


        /// <summary>
        /// The messages are interpolated when the pipeline is built, so they hold filtros.Id as it
        /// is at that moment. One request can call _ObterImpostoNacional up to three times, twice
        /// here and once in the result step. Whether those calls reach the database depends on the
        /// Memoize wrapper.
        /// </summary>
        public ResultadoValidacao<ObterCBSIBS_NacionalInput> _ExecutarValidacoes(ObterCBSIBS_NacionalInput filtros, EnterpriseDBContext dbContext)
        {
            var resultadoValidacao = new PipelineValidacoes<ObterCBSIBS_NacionalInput>(filtros)
                .Adicionar(r => r is not null && r.Id > 0,
                "ID não pode ser nulo ou zero")
                .Adicionar(r => _ObterImpostoNacional(r.Id, dbContext) is not null,
                $"Imposto id {filtros.Id} não encontrado na base de dados")
                .Adicionar(r => _ObterImpostoNacional(r.Id, dbContext).ID == r.Id,
                $"Falha ao consultar o imposto id {filtros.Id} na base de dados")
                .Executar();

            return resultadoValidacao;
        }

        /// <summary>
        /// Calls the lookup again instead of reusing the value seen during validation.
        /// </summary>
        private ResultadoOperacao<ObterCBSIBS_NacionalOutput> _ContinuarAposValidacoes(ObterCBSIBS_NacionalInput input, EnterpriseDBContext dbContext)
        {
            return new ResultadoOperacao<ObterCBSIBS_NacionalOutput>
            {
                Resultado = _ObterImpostoNacional(input.Id, dbContext),
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// The id is interpolated into the SQL text. Because it is an int, the text can only hold
        /// digits and an optional minus sign. NULL validity dates are replaced with fixed far-past
        /// and far-future dates, so the DateTime outputs are never null. The LEFT JOIN keeps the
        /// rate row even when no ITEM matches. When AtualizadoPor is NULL, the join uses a fixed
        /// OID instead, so a name can appear without an updater id.
        /// </summary>
        private static string _ObterSqlConsulta(int id)
        {
            var sql = $@"SELECT NA.ID, NA.pCBS, NA.pIBSUF, NA.pIBSMunicipio,ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') DtInicioVigencia,
            ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') DtFimVigencia, NA.AtualizadoEm, NA.AtualizadoPor, U.Nome AtualizadoPorNome 
            FROM ALIQUOTA_CBSIBS_NACIONAL NA 
            LEFT JOIN ITEM U WITH(NOLOCK) ON U.OID = ISNULL(NA.AtualizadoPor, 7)
            WHERE NA.ID = {id}";

            return sql;
        }

        #region [CACHE WARMING]
        //[OBSERVAÇÃO]: A memoização utilizada abaixo atua na categoria de CACHE SMART, que direciona a requisição para o cache caso ela ainda exista, caso contrário. Ela realiza uma consulta na base de dados.
        private readonly Func<int, EnterpriseDBContext, ObterCBSIBS_NacionalOutput> _ObterImpostoNacional = new Utils.Memoize<int, EnterpriseDBContext, ObterCBSIBS_NacionalOutput>((impostoOID, dbContext) =>
        {
            var sql = _ObterSqlConsulta(impostoOID);

            // Only the first row is used. When no row exists, the delegate returns null, and
            // validation reports that as "não encontrado".
            using (var reader = DB.ExecutarSQL.RetornarDataReaderMU(sql, dbContext, null))
            {
                if (reader.Read())
                {
                    // GetNullableValue maps NULL AtualizadoEm and AtualizadoPor to null. The two
                    // dates are already filled in by the SQL.
                    var output = new ObterCBSIBS_NacionalOutput
                    {
                        ID = reader.GetValue<int>($"ID"),
                        PercentualCBS = reader.GetValue<decimal>($"pCBS"),
                        PercentualIBSEstadual = reader.GetValue<decimal>($"pIBSUF"),
                        PercentualIBSMunicipal = reader.GetValue<decimal>($"pIBSMunicipio"),
                        DataInicioVigencia = reader.GetValue<DateTime>("DtInicioVigencia"),
                        DataFimVigencia = reader.GetValue<DateTime>("DtFimVigencia"),
                        AtualizadoEm = reader.GetNullableValue<DateTime>("AtualizadoEm"),
                        AtualizadoPorOid = reader.GetNullableValue<int>("AtualizadoPor"),
                        AtualizadoPorNome = reader.GetString("AtualizadoPorNome")
                    };
                    return output;
                }
                reader.Dispose();
                return null;
            }
        })._();
        #endregion
    }
}
