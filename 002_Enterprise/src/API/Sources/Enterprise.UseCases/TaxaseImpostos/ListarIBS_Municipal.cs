/*
 * Lists municipal IBS rates. Executar replaces a null input with empty filters and runs
 * _ExecutarValidacoes, and only when validation passes does it call _ContinuarAposValidacoes. That
 * method gets its rows from _ObterNoBanco, which runs the SQL built by _ObterSqlConsulta and maps
 * each reader row to an IBS_MunicipalOutput. The two lookup delegates are used only by validation,
 * to confirm that a filtered UF or municipality exists. Validation failures and thrown exceptions
 * both come back as a ResultadoOperacao instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.TaxaseImpostos
{
    using Enterprise.Models;

    public class ListarIBS_Municipal
    {
        #region Varíaveis Globais

        /// <summary>
        /// Finds a Cidade by Oid, passes it to DisposeEntity and returns it, or null when no city
        /// matches. The lambda is wrapped in Memoize and the delegate is built once per
        /// ListarIBS_Municipal instance.
        /// </summary>
        private Func<int, EnterpriseDBContext, Cidade> _ObterMunicipio = new Memoize<int, EnterpriseDBContext, Cidade>(
            (int municipioOID, EnterpriseDBContext dbContext) =>
            {
                var municipio = dbContext.Cidades.Where(x => x.Oid == municipioOID).FirstOrDefault();
                dbContext.DisposeEntity(municipio);
                return municipio;
            }
        )._();

        /// <summary>
        /// Same pattern as _ObterMunicipio, matching a Provincia by its exact Sigla.
        /// </summary>
        private Func<string, EnterpriseDBContext, Provincia> _ObterUF = new Memoize<string, EnterpriseDBContext, Provincia>(
            (string sigla, EnterpriseDBContext dbContext) =>
            {
                var uf = dbContext.Provincias.Where(x => x.Sigla == sigla).FirstOrDefault();
                dbContext.DisposeEntity(uf);
                return uf;
            }
        )._();

        #endregion

        public ResultadoOperacao<ListarIBS_MunicipalOutput> Executar(ListarIBS_MunicipalInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // A default input has every filter off (null UF and municipality, MinValue dates),
                // so a null input lists every rate.
                filtros = filtros == null ? new ListarIBS_MunicipalInput() : filtros;
                ResultadoValidacao<ListarIBS_MunicipalInput> resultValidacao = _ExecutarValidacoes(filtros, dbContext);
                // On failure the validation message fills the %mensagem key of the E000A template,
                // and no query runs.
                ResultadoOperacao<ListarIBS_MunicipalOutput> resultado = resultValidacao.DadosValidos
                    ? _ContinuarAposValidacoes(filtros, dbContext)
                    : new ResultadoOperacao<ListarIBS_MunicipalOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", resultValidacao.Mensagem}
                            })
                        }
                    };

                return resultado;
            }
            catch (System.Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<ListarIBS_MunicipalOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<ListarIBS_MunicipalInput> _ExecutarValidacoes(ListarIBS_MunicipalInput filtros, EnterpriseDBContext dbContext)
        {
            // Each rule passes when its filter is unset: a null UF or municipality, or either
            // bound of a date pair left at MinValue. For example, setting only
            // DataInicioVigenciaDe passes the third rule, and the query then gets just a lower
            // bound.
            PipelineValidacoes<ListarIBS_MunicipalInput> validacoes = new PipelineValidacoes<ListarIBS_MunicipalInput>(filtros)
                .Adicionar(RV => RV.UF == null || _ObterUF(RV.UF, dbContext) != null, "UF não encontrada na base de dados")
                .Adicionar(RV => !RV.MunicipioOid.HasValue || _ObterMunicipio(RV.MunicipioOid.GetValueOrDefault(), dbContext) != null, "Município não encontrado na base de dados")
                .Adicionar(RV => RV.DataInicioVigenciaDe == System.DateTime.MinValue || RV.DataInicioVigenciaAte == System.DateTime.MinValue || RV.DataInicioVigenciaDe <= RV.DataInicioVigenciaAte,
                "Data final para filtrar início da vigência deve ser maior ou igual a inicial")
                .Adicionar(RV => RV.DataFimVigenciaDe == System.DateTime.MinValue || RV.DataFimVigenciaAte == System.DateTime.MinValue || RV.DataFimVigenciaDe <= RV.DataFimVigenciaAte,
                "Data final para filtrar final da vigência deve ser maior ou igual a inicial");
            return validacoes.Executar();
        }


        private ResultadoOperacao<ListarIBS_MunicipalOutput> _ContinuarAposValidacoes(ListarIBS_MunicipalInput input, EnterpriseDBContext dbContext)
        {
            var IBS_Municipal = _ObterNoBanco(dbContext, input);
            return new ResultadoOperacao<ListarIBS_MunicipalOutput>()
            {
                Resultado = new ListarIBS_MunicipalOutput()                
                {
                    Aliquotas_IBS_Municipal = IBS_Municipal
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Appends one AND clause for each filter that is not null or MinValue to a base query
        /// whose WHERE 1=1 lets every clause start with AND.
        /// </summary>
        private string _ObterSqlConsulta(ListarIBS_MunicipalInput input)
        {
            // Null start and end dates become a fixed early date and a fixed late date, here and
            // in the filters and ordering below. As a result, a rate with no end date passes any
            // DataFimVigenciaDe bound but fails a DataFimVigenciaAte bound. UF comes from the
            // province of the rate's city, and MunicipioNome comes from ITEM, right-trimmed.
            string sql = @"SELECT NA.ID, NA.OIDCidade, NA.pIBS, NA.pVariacaoAliqReferencia, ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') DtInicioVigencia,
                ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') DtFimVigencia,  NA.AtualizadoEm, ISNULL(NA.AtualizadoPor, 7) AtualizadoPor, U.Nome AtualizadoPorNome, RTRIM(M.Nome) MunicipioNome, P.Sigla UF
            FROM ALIQUOTA_IBS_Municipal NA
            LEFT JOIN ITEM U WITH(NOLOCK) ON U.OID = ISNULL(NA.AtualizadoPor, 7)
            LEFT JOIN ITEM M WITH(NOLOCK) ON M.OID = NA.OIDCidade
			LEFT JOIN CIDADE C ON C.OID = NA.OIDCidade
			LEFT JOIN PROVINCIA P ON P.OID = C.RPROVINCIA            
            WHERE 1=1 ";

            // Single quotes in the UF are doubled so the value stays inside the SQL string
            // literal.
            sql += input.UF != null ? @" AND P.Sigla = '" + input.UF.Replace("'", "''") + @"' " : "";
            sql += input.MunicipioOid.HasValue ? $" AND NA.OIDCidade = {input.MunicipioOid} " : "";
            // Only the yyyy-MM-dd part is sent, so each bound compares against midnight of that
            // day.
            sql += input.DataInicioVigenciaDe != System.DateTime.MinValue ? $" AND ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') >= '{input.DataInicioVigenciaDe.ToString("yyyy-MM-dd")}' " : "";
            sql += input.DataInicioVigenciaAte != System.DateTime.MinValue ? $" AND ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') <= '{input.DataInicioVigenciaAte.ToString("yyyy-MM-dd")}' " : "";
            sql += input.DataFimVigenciaDe != System.DateTime.MinValue ? $" AND ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') >= '{input.DataFimVigenciaDe.ToString("yyyy-MM-dd")}' " : "";
            sql += input.DataFimVigenciaAte != System.DateTime.MinValue ? $" AND ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') <= '{input.DataFimVigenciaAte.ToString("yyyy-MM-dd")}' " : "";
            // The LEFT JOINs keep rates whose city has no province, or that have no city, and this
            // clause drops them.
            sql += " AND P.Sigla IS NOT NULL AND NA.OIDCidade IS NOT NULL ";
            // The newest start of validity comes first; rates with the same start are ordered by
            // later end, so open-ended rates lead.
            sql += $" ORDER BY ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') DESC, ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') DESC";
            return sql;
        }

        /// <summary>
        /// Reads the reader to its end and keeps the query's order; no rows gives an empty list,
        /// not null.
        /// </summary>
        private List<IBS_MunicipalOutput> _ObterNoBanco(EnterpriseDBContext dbContext, ListarIBS_MunicipalInput input)
        {
            using (var dr = ExecutarSQL.RetornarDataReaderMU(_ObterSqlConsulta(input), dbContext, null, false))
            {
                List<IBS_MunicipalOutput> resultado = new List<IBS_MunicipalOutput>();
                while (dr.Read())
                {
                    // Column names match the aliases in _ObterSqlConsulta. The validity dates are
                    // read as non-null because the query replaces nulls, while AtualizadoEm stays
                    // nullable.
                    resultado.Add(new()
                    {
                        ID = dr.GetValue<int>("ID"),
                        UF = dr.GetString("UF"),
                        MunicipioOid = dr.GetValue<int>("OIDCidade"),
                        MunicipioNome = dr.GetString("MunicipioNome"),
                        PercentualIBS = dr.GetValue<decimal>("pIBS"),
                        PercentualVariacaoAliqReferencia = dr.GetValue<decimal>("pVariacaoAliqReferencia"),
                        DataInicioVigencia = dr.GetValue<System.DateTime>("DtInicioVigencia"),
                        DataFimVigencia = dr.GetValue<System.DateTime>("DtFimVigencia"),
                        AtualizadoEm = dr.GetNullableValue<System.DateTime>("AtualizadoEm"),
                        AtualizadoPorOid = dr.GetNullableValue<int>("AtualizadoPor"),
                        AtualizadoPorNome = dr.GetString("AtualizadoPorNome"),
                    });
                }
                dr.Dispose();
                return resultado;
            };
        }
    }
}
