/*
 * Looks up one stored value for a TpO and a single integration parameter. Executar calls _Executar
 * either directly or through a static memoized delegate, and turns any exception into an error
 * result. _Executar validates first and queries only when validation passes, so _ObterNoBanco can
 * rely on a TpO key and a parameter Oid above 7. The query walks from the TpO through
 * DESCENDENCIATPO to TPOINTERFERENCIA and returns the first row read, or an empty Valor when
 * nothing matches.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;

namespace Enterprise.UseCases.TPO
{
    public class ObterValorIntegracaoTpO
    {
        private readonly Log log = new("ObterValorIntegracaoTpO");

        /// <summary>
        /// Static, so every instance shares it; the key is the (input, context) tuple, and because
        /// the input is a record, inputs with equal property values and the same context instance
        /// give equal keys.
        /// </summary>
        private static readonly Func<(ObterValorIntegracaoTpOInput, EnterpriseDBContext), ResultadoOperacao<ObterValorIntegracaoTpOOutput>>
            _ExecutarComCache = new MemoizeOneArgument<(ObterValorIntegracaoTpOInput, EnterpriseDBContext), ResultadoOperacao<ObterValorIntegracaoTpOOutput>>(input =>
            {
                return _Executar(input.Item1, input.Item2);
            }).Memoize();

        /// <summary>
        /// With usarCache false the memoized delegate is skipped and the database is always
        /// queried; exceptions from either path come back as an error ResultadoOperacao instead of
        /// being thrown.
        /// </summary>
        public ResultadoOperacao<ObterValorIntegracaoTpOOutput> Executar(ObterValorIntegracaoTpOInput filtros, EnterpriseDBContext dbContext, bool usarCache = true)
        {
            try
            {
                var resultado = usarCache ? _ExecutarComCache((filtros, dbContext)) : _Executar(filtros, dbContext);

                return resultado;
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<ObterValorIntegracaoTpOOutput>.Obter(e);
            }
        }

        private static ResultadoOperacao<ObterValorIntegracaoTpOOutput> _Executar(ObterValorIntegracaoTpOInput input, EnterpriseDBContext dbContext)
        {
            var resultadosValidacao = _ExecutarValidacoes(input, dbContext);

            // A failed pipeline yields status ERRO, code E000A, a null Resultado and the pipeline
            // message passed under the %mensagem key.
            if (!resultadosValidacao.DadosValidos)
            {
                var mensagens = new ObterMensagemErro();

                return new ResultadoOperacao<ObterValorIntegracaoTpOOutput>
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

        public static ResultadoValidacao<ObterValorIntegracaoTpOInput> _ExecutarValidacoes(ObterValorIntegracaoTpOInput filtros, EnterpriseDBContext dbContext)
        {
            // A TpO is accepted by an Oid above 7 or by non-blank TPO text; for example TpoOid 0
            // with TPO "1.2" passes the first rule.
            var pipeline = new PipelineValidacoes<ObterValorIntegracaoTpOInput>(filtros)
                .Adicionar(_ => filtros.TpoOid > 7 || !string.IsNullOrWhiteSpace(filtros.TPO), _ => "É obrigatório informar o TpO.")
                .Adicionar(_ => filtros.OidTpoIntegracao > 7, _ => "É obrigatório informar o parâmetro do TpO.");

            return pipeline.Executar();
        }

        private static ResultadoOperacao<ObterValorIntegracaoTpOOutput> _ObterNoBanco(ObterValorIntegracaoTpOInput filtros, EnterpriseDBContext dbContext)
        {
            var parametros = new List<ParametroSQL>();

            parametros.Add(new ParametroSQL() { Nome = "@OidTpOIntegracao", Valor = filtros.OidTpoIntegracao });

            // The derived table X finds, per HIERARQUIAMASCARA, the lowest D.NIVEL among rows with
            // an entry for this parameter, and the outer join keeps only rows at that level. The
            // WHERE ends with a space so the filter appended next reads correctly.
            var sqlCommand =
                @"SELECT RTRIM(I.VALOR) VALOR
                    FROM TPO_R TPO (NOLOCK) 
                     JOIN DESCENDENCIATPO D (NOLOCK) ON TPO.OID = D.RSUB 
                     JOIN TPOINTERFERENCIA I (NOLOCK) ON I.RTPO = D.RSUPER AND I.RTPOINTEGRACAO = @OidTpOIntegracao
                     JOIN (SELECT TPO.HIERARQUIAMASCARA, MIN(D.NIVEL) NIVEL 
                                FROM TPO_R TPO (NOLOCK) 
                                 JOIN DESCENDENCIATPO D (NOLOCK) ON TPO.OID =D.RSUB 
                                 JOIN TPOINTERFERENCIA I (NOLOCK) ON I.RTPO = D.RSUPER AND I.RTPOINTEGRACAO = @OidTpOIntegracao
                                GROUP BY TPO.HIERARQUIAMASCARA) X ON X.HIERARQUIAMASCARA = TPO.HIERARQUIAMASCARA AND X.NIVEL = D.NIVEL
                    WHERE TPO.OID > 7 ";
            // When both keys are set the Oid wins and TPO is ignored; only one filter is ever
            // appended.
            if (filtros.TpoOid > 7)
            {
                sqlCommand += "AND TPO.OID = @OidTpO";
                parametros.Add(new ParametroSQL() { Nome = "@OidTpO", Valor = filtros.TpoOid });
            }
            else
            {
                sqlCommand += "AND TPO.HIERARQUIANUMERO = @TpO";
                parametros.Add(new ParametroSQL() { Nome = "@TpO", Valor = filtros.TPO });
            }


            using (var reader = ExecutarSQL.RetornarDataReader(sqlCommand, dbContext, parametros))
            {
                // If no row is read, Valor stays empty and TpOIntegracaoOid stays 0.
                var output = new ObterValorIntegracaoTpOOutput { Valor = "" };

                // Only the first row is used; with no ORDER BY, which tied row comes first is left
                // to the database, and a NULL VALOR becomes an empty string.
                if (reader.Read())
                {
                    output.Valor = !reader.IsDBNull(reader.GetOrdinal("VALOR")) ? reader.GetString(reader.GetOrdinal("VALOR")) : "";
                    output.TpOIntegracaoOid = filtros.OidTpoIntegracao;
                }

                return new ResultadoOperacao<ObterValorIntegracaoTpOOutput>
                {
                    Resultado = output,
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
        }
    }
}
