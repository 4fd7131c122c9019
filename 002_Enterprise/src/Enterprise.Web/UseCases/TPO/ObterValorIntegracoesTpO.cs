/*
 * Looks up the stored values for one TpO and several integration parameters in one query,
 * returning entries that cover each requested parameter. The call path matches the
 * single-parameter lookup: Executar picks the memoized or direct path and converts exceptions, and
 * _Executar validates before querying. _ObterNoBanco opens its own SqlConnection from the
 * context's connection string, builds one named parameter per requested Oid, and adds empty values
 * for Oids the query did not return.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Text;

namespace Enterprise.UseCases.TPO
{
    public class ObterValorIntegracoesTpO
    {
        private readonly Log log = new("ObterValorIntegracoesTpO");

        /// <summary>
        /// Static, so all instances share it; record equality compares the TpOIntegracaoOid array
        /// by reference, so equal numbers held in different arrays give different keys.
        /// </summary>
        private static readonly Func<(ObterValorIntegracoesTpOInput, EnterpriseDBContext), ResultadoOperacao<List<ValorIntegracaoTpOOutput>>>
            _ExecutarComCache = new MemoizeOneArgument<(ObterValorIntegracoesTpOInput, EnterpriseDBContext), ResultadoOperacao<List<ValorIntegracaoTpOOutput>>>(input =>
            {
                return _Executar(input.Item1, input.Item2);
            }).Memoize();

        /// <summary>
        /// usarCache false skips the memoized delegate; any exception becomes an error result
        /// rather than propagating.
        /// </summary>
        public ResultadoOperacao<List<ValorIntegracaoTpOOutput>> Executar(ObterValorIntegracoesTpOInput filtros, EnterpriseDBContext dbContext, bool usarCache = true)
        {
            try
            {
                var resultado = usarCache ? _ExecutarComCache((filtros, dbContext)) : _Executar(filtros, dbContext);

                return resultado;
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<List<ValorIntegracaoTpOOutput>>.Obter(e);
            }
        }

        private static ResultadoOperacao<List<ValorIntegracaoTpOOutput>> _Executar(ObterValorIntegracoesTpOInput input, EnterpriseDBContext dbContext)
        {
            var resultadosValidacao = _ExecutarValidacoes(input, dbContext);

            if (!resultadosValidacao.DadosValidos)
            {
                var mensagens = new ObterMensagemErro();

                return new ResultadoOperacao<List<ValorIntegracaoTpOOutput>>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = mensagens.Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadosValidacao.Mensagem } })
                    }
                };
            }

            return _ObterNoBanco(input, dbContext);
        }

        /// <summary>
        /// Only the first element of TpOIntegracaoOid is checked against 7, and the rest go to the
        /// query as given; a null or empty array fails here, so _ObterNoBanco never enumerates a
        /// null array.
        /// </summary>
        public static ResultadoValidacao<ObterValorIntegracoesTpOInput> _ExecutarValidacoes(ObterValorIntegracoesTpOInput filtros, EnterpriseDBContext dbContext)
        {
            var pipeline = new PipelineValidacoes<ObterValorIntegracoesTpOInput>(filtros)
                .Adicionar(_ => filtros.TpOOid > 7 || !string.IsNullOrWhiteSpace(filtros.TpO), _ => "É obrigatório informar o TpO.")
                .Adicionar(_ => filtros.TpOIntegracaoOid != null && filtros.TpOIntegracaoOid.Length > 0 && filtros.TpOIntegracaoOid[0] > 7, _ => "É obrigatório informar pelo menos um parâmetro do TpO.");

            return pipeline.Executar();
        }

        private static ResultadoOperacao<List<ValorIntegracaoTpOOutput>> _ObterNoBanco(ObterValorIntegracoesTpOInput filtros, EnterpriseDBContext dbContext)
        {
            using (var connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                connection.Open();

                // For Oids [10, 20] this gives "@OidTpOIntegracao0,@OidTpOIntegracao1", placed in
                // both IN lists below; the values travel only as parameters, which both lists
                // share.
                var oidsIntegracao = string.Join(',', filtros.TpOIntegracaoOid.Select((oid, indice) => $"@OidTpOIntegracao{indice}"));

                var parametros = new List<SqlParameter>();

                for (var indice = 0; indice < filtros.TpOIntegracaoOid.Length; indice++)
                {
                    parametros.Add(new SqlParameter() { ParameterName = $"@OidTpOIntegracao{indice}", Value = filtros.TpOIntegracaoOid[indice] });
                }

                // Unlike the single-parameter query, the derived table also groups and joins on
                // RTPOINTEGRACAO, so the lowest NIVEL is chosen per mask and per parameter, and
                // each parameter can come from a different ancestor level.
                var sqlCommand =
                $@"SELECT RTRIM(I.VALOR) VALOR, I.RTPOINTEGRACAO
                    FROM TPO_R TPO (NOLOCK) 
                     JOIN DESCENDENCIATPO D (NOLOCK) ON TPO.OID = D.RSUB 
                     JOIN TPOINTERFERENCIA I (NOLOCK) ON I.RTPO = D.RSUPER AND I.RTPOINTEGRACAO IN ({oidsIntegracao})
                     JOIN (SELECT TPO.HIERARQUIAMASCARA, MIN(D.NIVEL) NIVEL, I.RTPOINTEGRACAO 
                                FROM TPO_R TPO (NOLOCK) 
                                 JOIN DESCENDENCIATPO D (NOLOCK) ON TPO.OID =D.RSUB 
                                 JOIN TPOINTERFERENCIA I (NOLOCK) ON I.RTPO = D.RSUPER AND I.RTPOINTEGRACAO IN ({oidsIntegracao})
                                GROUP BY TPO.HIERARQUIAMASCARA, I.RTPOINTEGRACAO) X ON X.HIERARQUIAMASCARA = TPO.HIERARQUIAMASCARA AND X.NIVEL = D.NIVEL AND X.RTPOINTEGRACAO = I.RTPOINTEGRACAO
                    WHERE TPO.OID > 7 ";
                // An Oid above 7 takes priority over the TpO text when both are given.
                if (filtros.TpOOid > 7)
                {
                    sqlCommand += "AND TPO.OID = @OidTpO";
                    parametros.Add(new SqlParameter() { ParameterName = "@OidTpO", Value = filtros.TpOOid });
                }
                else
                {
                    sqlCommand += "AND TPO.HIERARQUIANUMERO = @TpO";
                    parametros.Add(new SqlParameter() { ParameterName = "@TpO", Value = filtros.TpO });
                }

                using var command = new SqlCommand(sqlCommand, connection);

                foreach (var parametro in parametros)
                {
                    command.Parameters.Add(parametro);
                }

                using var reader = command.ExecuteReader();

                var resultados = new List<ValorIntegracaoTpOOutput>();

                // Every row is kept, so rows tied at one level can give several entries for a
                // parameter; the cast needs RTPOINTEGRACAO to be read as an int, otherwise it
                // throws and Executar returns the error result.
                while (reader.Read())
                {
                    resultados.Add(new ValorIntegracaoTpOOutput
                    {
                        Valor = !reader.IsDBNull(reader.GetOrdinal("VALOR")) ? reader.GetString(reader.GetOrdinal("VALOR")) : "",
                        TpOIntegracaoOid = (int)reader["RTPOINTEGRACAO"]
                    });
                }

                // Fills gaps so each requested Oid is covered: with [10, 20] and rows only for 10,
                // an entry with empty Valor is added for 20. Database rows come first, then added
                // entries in request order; a repeated Oid gets no second added entry.
                foreach (var oid in filtros.TpOIntegracaoOid)
                {
                    if (!resultados.Any(x => x.TpOIntegracaoOid == oid))
                    {
                        resultados.Add(new ValorIntegracaoTpOOutput
                        {
                            Valor = "",
                            TpOIntegracaoOid = oid
                        });
                    }
                }

                return new ResultadoOperacao<List<ValorIntegracaoTpOOutput>>
                {
                    Resultado = resultados,
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
        }
    }
}
