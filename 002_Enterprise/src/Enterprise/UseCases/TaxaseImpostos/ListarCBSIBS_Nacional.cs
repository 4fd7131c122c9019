/*
 * Lists national CBS/IBS rate records, optionally filtered by ranges on vigency start and end
 * dates. A null filter object becomes an all-defaults input. Validation checks that each range is
 * ordered. The SQL is then built from whichever bounds are set and read row by row into output
 * objects. No transaction is opened.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.TaxaseImpostos
{
    public class ListarCBSIBS_Nacional
    {
        public ResultadoOperacao<ListarCBSIBS_NacionalOutput> Executar(ListarCBSIBS_NacionalInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // A null filter means no filtering. Every date stays DateTime.MinValue, which the
                // checks and the SQL builder treat as unset.
                filtros = filtros ?? new ListarCBSIBS_NacionalInput();

                var validacao = _ExecutarValidacoes(filtros, dbContext);

                // A failed check yields error E000A with a null Resultado. Otherwise the query
                // runs and returns SUCESSO.
                var resultado = validacao.DadosValidos 
                    ? _ContinuarAposValidacoes(filtros, dbContext) 
                    : new ResultadoOperacao<ListarCBSIBS_NacionalOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new System.Collections.Generic.Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
                        }
                    };

                return resultado;
            }
            catch (System.Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<ListarCBSIBS_NacionalOutput>.Obter(excecao);
            }
        }

        /// <summary>
        /// Each range passes when either bound is unset. For example, DataInicioVigenciaDe set and
        /// DataInicioVigenciaAte at MinValue passes. When both bounds are set, De must not be later
        /// than Ate.
        /// </summary>
        public ResultadoValidacao<ListarCBSIBS_NacionalInput> _ExecutarValidacoes(ListarCBSIBS_NacionalInput filtros, EnterpriseDBContext dbContext)
        {
            var validacao = new PipelineValidacoes<ListarCBSIBS_NacionalInput>(filtros)
                .Adicionar(r => r.DataInicioVigenciaDe == DateTime.MinValue || r.DataInicioVigenciaAte == DateTime.MinValue || r.DataInicioVigenciaDe <= r.DataInicioVigenciaAte,
                "Data final para filtrar início da vigência deve ser maior ou igual a inicial")

                .Adicionar(r => r.DataFimVigenciaDe == DateTime.MinValue || r.DataFimVigenciaAte == DateTime.MinValue || r.DataFimVigenciaDe <= r.DataFimVigenciaAte,
                "Data final para filtrar final da vigência deve ser maior ou igual a inicial");

            return validacao.Executar();
        }

        private ResultadoOperacao<ListarCBSIBS_NacionalOutput> _ContinuarAposValidacoes(ListarCBSIBS_NacionalInput input, EnterpriseDBContext dbContext)
        {
            var lista_cbsibs_nacional = _ObterNoBanco(dbContext, input);

            return new ResultadoOperacao<ListarCBSIBS_NacionalOutput>
            {
                Resultado = new ListarCBSIBS_NacionalOutput
                {
                    Aliquotas_CBSIBS_Nacional = lista_cbsibs_nacional,
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        private string _ObterSqlConsulta(ListarCBSIBS_NacionalInput input)
        {
            // ISNULL replaces a missing start with a far-past sentinel and a missing end with a
            // far-future one. Open-ended rows therefore compare and sort as if they always began
            // or never end. The LEFT JOIN keeps rows with no matching ITEM for the updater name.
            // WHERE 1=1 lets each optional filter start with AND.
            string sql = @"SELECT NA.ID, NA.pCBS, NA.pIBSUF, NA.pIBSMunicipio,  ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') DtInicioVigencia, 
            ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') DtFimVigencia, NA.AtualizadoEm, NA.AtualizadoPor, U.Nome AtualizadoPorNome           
            FROM ALIQUOTA_CBSIBS_NACIONAL NA 
            LEFT JOIN ITEM U WITH(NOLOCK) ON U.OID = ISNULL(NA.AtualizadoPor, 7)
            WHERE 1=1 ";

            // Each bound is appended only when set. The yyyy-MM-dd format drops the filter's time
            // of day. A row with no end date takes the far-future sentinel, so it passes any
            // DataFimVigenciaDe filter and fails any DataFimVigenciaAte filter earlier than that
            // sentinel.
            sql += input.DataInicioVigenciaDe != DateTime.MinValue ? $" AND ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') >= '{input.DataInicioVigenciaDe:yyyy-MM-dd}' " : "";
            sql += input.DataInicioVigenciaAte != DateTime.MinValue ? $" AND ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') <= '{input.DataInicioVigenciaAte:yyyy-MM-dd}' " : "";
            sql += input.DataFimVigenciaDe != DateTime.MinValue ? $" AND ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') >= '{input.DataFimVigenciaDe:yyyy-MM-dd}' " : "";
            sql += input.DataFimVigenciaAte != DateTime.MinValue ? $" AND ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') <= '{input.DataFimVigenciaAte:yyyy-MM-dd}' " : "";
            // Newest start date first. Rows with equal start dates then show the latest end first,
            // with open-ended rows ahead.
            sql += " ORDER BY ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') DESC, ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') DESC";

            return sql;
        }

        private List<CBSIBS_NacionalOutput> _ObterNoBanco(EnterpriseDBContext dbContext, ListarCBSIBS_NacionalInput input)
        {
            // Rows are read in the query's order, so the list keeps the descending vigency
            // ordering.
            using (DataReaderMU leitor = ExecutarSQL.RetornarDataReaderMU(_ObterSqlConsulta(input), dbContext))
            {
                var listaCBSIBS_Nacional = new List<CBSIBS_NacionalOutput>();

                while (leitor.Read())
                {
                    // The two vigency dates are read as non-nullable because the SQL's ISNULL
                    // always supplies a value. AtualizadoEm and AtualizadoPor come from the table
                    // unchanged and are read as nullable.
                    listaCBSIBS_Nacional.Add(new CBSIBS_NacionalOutput
                    {
                        ID = leitor.GetValue<int>("ID"),
                        PercentualCBS = leitor.GetValue<decimal>("pCBS"),
                        PercentualIBSEstadual = leitor.GetValue<decimal>("pIBSUF"),
                        PercentualIBSMunicipal = leitor.GetValue<decimal>("pIBSMunicipio"),
                        DataInicioVigencia = leitor.GetValue<DateTime>("DtInicioVigencia"),
                        DataFimVigencia = leitor.GetValue<DateTime>("DtFimVigencia"),
                        AtualizadoEm = leitor.GetNullableValue<DateTime>("AtualizadoEm"),
                        AtualizadoPorOid = leitor.GetNullableValue<int>("AtualizadoPor"),
                        AtualizadoPorNome = leitor.GetString("AtualizadoPorNome"),
                    });
                }

                leitor.Dispose();

                return listaCBSIBS_Nacional;
            }
        }
    }
}
