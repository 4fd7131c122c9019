/*
 * Lists the lots of products in promotions that have not yet ended, for all products or for a
 * comma-separated list of codes, and wraps them in a LotesProdutosEmOfertaOutPut. Executar
 * validates the filters, and then _ContinuarAposValidacoes chooses the product list.
 * _ListarLotesProdutosEmOferta runs raw SQL and maps the rows into output items. The SQL
 * placeholders and the bound values both come from _SepararCodigosProdutos on the same string,
 * which keeps @produtoN names and values aligned. A validation failure becomes error E000A, and an
 * exception becomes an error result.
 */
using Enterprise.DB;
using Enterprise.UseCases.AjustaEst.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.AjustaEst
{
    public class ListarLotesProdutosEmOferta
    {
        public ResultadoOperacao<LotesProdutosEmOfertaOutPut> Executar(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);
                ResultadoOperacao<LotesProdutosEmOfertaOutPut> resultado;
                if (resultadoValidacao.DadosValidos)
                {
                    resultado = _ContinuarAposValidacoes(filtros, dbContext);
                }
                else
                {
                    // A failed validation returns error E000A, with the pipeline's message
                    // substituted for the %mensagem placeholder, and no query runs.
                    resultado = new ResultadoOperacao<LotesProdutosEmOfertaOutPut>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } }) }
                    };
                }
                return resultado;
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<LotesProdutosEmOfertaOutPut>.Obter(ex);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
        {
            // Listing every product needs no checks, so the pipeline runs with no rules.
            if (filtros.ListarTodosProdutos)
            {
                return new PipelineValidacoes<string>().Executar();
            }

            return new PipelineValidacoes<string>()
                        .Adicionar(_ => filtros.ListaProdutos.Length > 0, "Produtos devem ser informados")
                        .Executar();
        }

        public ResultadoOperacao<LotesProdutosEmOfertaOutPut> _ContinuarAposValidacoes(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
        {
            // An empty string tells both the SQL builder and the parameter loop that no product
            // filter applies.
            var listaProdutos = filtros.ListarTodosProdutos ? "" : filtros.ListaProdutos;
            List<LotesProdutosEmOfertaOutPutItem> lotesProdutosOferta = new();
            lotesProdutosOferta = _ListarLotesProdutosEmOferta(listaProdutos, dbContext);
            
            return new ResultadoOperacao<LotesProdutosEmOfertaOutPut>
            {
                Resultado = new LotesProdutosEmOfertaOutPut { LotesProdutosOferta = lotesProdutosOferta },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        public List<LotesProdutosEmOfertaOutPutItem> _ListarLotesProdutosEmOferta(string listaProdutos, EnterpriseDBContext dbContext)
        {
            // Opens a separate ADO.NET connection from the EF context's connection string, so the
            // query bypasses the DbContext. The using block closes it even on the return from
            // inside.
            using (SqlConnection sqlConnection = new(dbContext.Database.GetDbConnection().ConnectionString))
            {
                sqlConnection.Open();

                var sql = _ObterSqlLotesProdutosOferta(listaProdutos);
                using (SqlCommand cmd = new SqlCommand(sql, sqlConnection))
                {
                    var codigosProdutos = _SepararCodigosProdutos(listaProdutos);
                    // Binds one parameter per code, as @produto0, @produto1 and so on in split
                    // order. For the empty list nothing is bound, which matches the unfiltered
                    // query.
                    for (int i = 0; i < codigosProdutos.Count; i++)
                    {
                        cmd.Parameters.AddWithValue($"@produto{i}", codigosProdutos[i]);
                    }

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        List<LotesProdutosEmOfertaOutPutItem> lista = new();
                        while (reader.Read())
                        {
                            // The direct casts need non-null values of the exact type. The query
                            // coalesces the stored quantities and emits the computed ones as a
                            // NUMERIC zero, so all four read as decimal.
                            LotesProdutosEmOfertaOutPutItem item = new()
                            {
                                Oid = (int)reader["OID"],
                                OidPromocao = (int)reader["OIDPROMOCAO"],
                                NomePromocao = (string)reader["NOMEPROMOCAO"],
                                CodigoProduto = (string)reader["CODIGOPRODUTO"],
                                LoteInterno = (string)reader["LOTEINTERNO"],
                                QuantidadeReservadaArmazenada = (decimal)reader["QUANTIDADERESERVADAARMAZENADA"],
                                QuantidadeReservadaApurada = (decimal)reader["QUANTIDADERESERVADAAPURADA"],
                                QuantidadeVendidaArmazenada = (decimal)reader["QUANTIDADEVENDIDAARMAZENADA"],
                                QuantidadeVendidaApurada = (decimal)reader["QUANTIDADEVENDIDAAPURADA"]
                            };
                            lista.Add(item);
                        }
                        return lista;
                    }
                }
            }
        }

        public string _ObterSqlLotesProdutosOferta(string listaProdutos)
        {
            string sql;
            // A non-empty list selects the IN-filtered query. For example, "'A1', 'B2'" gives the
            // placeholders "@produto0, @produto1".
            if (listaProdutos.Length > 0)
            {
                var parametros = string.Join(", ", _SepararCodigosProdutos(listaProdutos).Select((_, i) => $"@produto{i}"));
                // Keeps promotions whose end date is today or later, comparing dates only, so a
                // promotion ending today still appears. The promotion name comes from ITEM, and
                // the computed quantities come back as 0.
                sql = $@"
                SELECT LP.ID OID, LP.RPROMOCAO OIDPROMOCAO, IT.NOME NOMEPROMOCAO, LP.CODPRO CODIGOPRODUTO, LP.LOTEINTERNO, 
	                   COALESCE(LP.QTDERESERVADA,0) QUANTIDADERESERVADAARMAZENADA, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADAAPURADA, 
	                   COALESCE(LP.QTDEVENDIDA,0) QUANTIDADEVENDIDAARMAZENADA, CAST(0 AS NUMERIC(13,3)) QUANTIDADEVENDIDAAPURADA
                  FROM PROMOCAO P
                  JOIN PRODUTOPROMOCAO PP ON PP.RPROMOCAO = P.OID
                  JOIN LOTEPROMOCAO LP ON PP.RPROMOCAO = LP.RPROMOCAO AND PP.CODIGOEXTERNO1 = LP.CODPRO
                  JOIN ITEM IT ON IT.OID = PP.RPROMOCAO
                 WHERE CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE)
                   AND LP.CODPRO IN ({parametros})
                 ORDER BY LP.RPROMOCAO, LP.CODPRO, LP.LOTEINTERNO ";
            }
            else
            {
                // Same query without the product filter, used when every product is listed.
                sql = $@"
                SELECT LP.ID OID, LP.RPROMOCAO OIDPROMOCAO, IT.NOME NOMEPROMOCAO, LP.CODPRO CODIGOPRODUTO, LP.LOTEINTERNO, 
	                   COALESCE(LP.QTDERESERVADA,0) QUANTIDADERESERVADAARMAZENADA, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADAAPURADA, 
	                   COALESCE(LP.QTDEVENDIDA,0) QUANTIDADEVENDIDAARMAZENADA, CAST(0 AS NUMERIC(13,3)) QUANTIDADEVENDIDAAPURADA
                  FROM PROMOCAO P
                  JOIN PRODUTOPROMOCAO PP ON PP.RPROMOCAO = P.OID
                  JOIN LOTEPROMOCAO LP ON PP.RPROMOCAO = LP.RPROMOCAO AND PP.CODIGOEXTERNO1 = LP.CODPRO
                  JOIN ITEM IT ON IT.OID = PP.RPROMOCAO
                 WHERE CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE)
                 ORDER BY LP.RPROMOCAO, LP.CODPRO, LP.LOTEINTERNO ";
            }

            return sql;
        }

        private static List<string> _SepararCodigosProdutos(string listaProdutos)
        {
            // Splits on commas, trims, drops empty entries, and strips surrounding single quotes
            // while turning doubled quotes back into one. For example, "'X''Y', Z" yields X'Y and
            // Z, while a lone quote character is kept as is.
            return listaProdutos
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(codigo => codigo.Length >= 2 && codigo.StartsWith('\'') && codigo.EndsWith('\'')
                    ? codigo[1..^1].Replace("''", "'")
                    : codigo)
                .ToList();
        }
    }
}
