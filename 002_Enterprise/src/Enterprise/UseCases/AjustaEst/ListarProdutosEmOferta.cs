/*
 * Lists products in promotions that have not yet ended, either all of them or only the codes in a
 * comma-separated string. Executar runs the validation step and then the query step. A failed
 * validation becomes an E000A error result, and any thrown exception becomes a result through
 * ObterResultadoOperacaoParaExcecao. The query step builds the SQL text and its @produto
 * parameters from the same parsed code list, then maps each row to a ProdutosEmOfertaOutPutItem.
 */
using System.Data;
using Enterprise.DB;
using Enterprise.UseCases.AjustaEst.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using NPOI.SS.UserModel;

namespace Enterprise.UseCases.AjustaEst;

public class ListarProdutosEmOferta
{
    public ResultadoOperacao<ProdutosEmOfertaOutPut> Executar(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {
            var validacoes = _ExecutarValidacoes(filtros, dbContext);
            if ( validacoes.DadosValidos )
            {
                return _ContinuarAposValidacoes(filtros, dbContext);
            }
            else
            {
                // The validation message goes to ObterMensagemErro under the %mensagem key, and
                // Resultado stays null.
                return new ResultadoOperacao<ProdutosEmOfertaOutPut>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A",
                            new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } })
                    }
                };
            }
        }
        catch ( Exception e )
        {
            // Exceptions from the query end here instead of reaching the caller, including a
            // failed cast while mapping a row.
            return ObterResultadoOperacaoParaExcecao<ProdutosEmOfertaOutPut>.Obter(e);
        }       
    }

    public ResultadoValidacao<string> _ExecutarValidacoes(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
    {
        // With ListarTodosProdutos set, the pipeline has no checks and ListaProdutos is never
        // read. Otherwise ListaProdutos must be a non-empty string.
        if ( filtros.ListarTodosProdutos )
        {
            return new PipelineValidacoes<string>()
            .Executar();
        }
        
        return new PipelineValidacoes<string>()
            .Adicionar(_ => filtros.ListaProdutos.Length > 0, "Produtos devem ser informados")
            .Executar();
    }

    public ResultadoOperacao<ProdutosEmOfertaOutPut> _ContinuarAposValidacoes(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
    {
        var retorno = new List<ProdutosEmOfertaOutPutItem>();
        // An empty string means all products. Both _ObterSqlProdutosOferta and
        // _ListarProdutosEmOferta test Length > 0, so the unfiltered query runs with no
        // parameters.
        var produtos = filtros.ListarTodosProdutos ? "" : filtros.ListaProdutos;
        retorno = _ListarProdutosEmOferta(produtos, dbContext);
        return new ResultadoOperacao<ProdutosEmOfertaOutPut>()
        {
            Resultado = new ProdutosEmOfertaOutPut()
            {
                ProdutosOferta = retorno
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO   
        };
    }
    
    public List<ProdutosEmOfertaOutPutItem> _ListarProdutosEmOferta(string listaProdutos, EnterpriseDBContext dbContext)
    {
        // Opens a separate ADO.NET connection from the EF context's connection string, and
        // disposes it when the method returns.
        using ( var connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString) )
        {
            connection.Open();
            var sql = _ObterSqlProdutosOferta(listaProdutos);
            using ( var command = new SqlCommand(sql, connection) )
            {
                if ( listaProdutos.Length > 0 )
                {
                    // The names must match the placeholders built in _ObterSqlProdutosOferta. Both
                    // parse the same string and number the codes by position, so three codes give
                    // @produto0, @produto1 and @produto2.
                    var codigos = _ObterCodigosProdutos(listaProdutos);
                    for ( var i = 0; i < codigos.Count; i++ )
                    {
                        command.Parameters.AddWithValue($"@produto{i}", codigos[i]);
                    }
                }
                using ( var reader = command.ExecuteReader() )
                {
                    var result = new List<ProdutosEmOfertaOutPutItem>();
                    while ( reader.Read() )
                    {
                        // These direct casts need non-null values of exactly these types, which
                        // the SQL supplies through COALESCE and CAST(0 AS NUMERIC(13,3)).
                        var item = new ProdutosEmOfertaOutPutItem
                        {
                            Oid = (int)reader["OID"],
                            OidPromocao = (int)reader["OIDPROMOCAO"],
                            NomePromocao = (string)reader["NOMEPROMOCAO"],
                            CodigoProduto = (string)reader["CODIGOPRODUTO"],
                            QuantidadeReservadaArmazenada = (decimal)reader["QUANTIDADERESERVADAARMAZENADA"],
                            QuantidadeReservadaApurada = (decimal)reader["QUANTIDADERESERVADAAPURADA"],
                            QuantidadeVendidaArmazenada = (decimal)reader["QUANTIDADEVENDIDAARMAZENADA"],
                            QuantidadeVendidaApurada = (decimal)reader["QUANTIDADEVENDIDAAPURADA"]
                        };
                        result.Add(item);
                    }
                    return result;
                }
            }
        }
    }

    public string _ObterSqlProdutosOferta(string listaProdutos)
    {
        var sql = "";
        if ( listaProdutos.Length > 0 )
        {
            // Only placeholder names go into the SQL text, while the codes travel as parameters;
            // "A,B" yields "@produto0,@produto1".
            var parametros = string.Join(",", _ObterCodigosProdutos(listaProdutos).Select((_, i) => $"@produto{i}"));
            // Keeps promotions whose end date, compared by date only, is today or later. A null
            // stored quantity becomes zero, and both Apurada columns are always zero.
            sql = $@"
                SELECT PP.OID, PP.RPROMOCAO OIDPROMOCAO, IT.NOME NOMEPROMOCAO, PP.CODIGOEXTERNO1 CODIGOPRODUTO, 
	                   COALESCE(PP.QTDERESERVADA,0) QUANTIDADERESERVADAARMAZENADA, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADAAPURADA, 
	                   COALESCE(PP.QTDEVENDIDA,0) QUANTIDADEVENDIDAARMAZENADA, CAST(0 AS NUMERIC(13,3)) QUANTIDADEVENDIDAAPURADA
                  FROM PROMOCAO P
                  JOIN PRODUTOPROMOCAO PP ON PP.RPROMOCAO = P.OID
                  JOIN ITEM IT ON IT.OID = PP.RPROMOCAO
                 WHERE CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE)
                   AND PP.CODIGOEXTERNO1 IN ({parametros}) 
                 ORDER BY PP.RPROMOCAO, PP.CODIGOEXTERNO1";
        }
        else
        {
            sql = $@"
                SELECT PP.OID, PP.RPROMOCAO OIDPROMOCAO, IT.NOME NOMEPROMOCAO, PP.CODIGOEXTERNO1 CODIGOPRODUTO, 
	                   COALESCE(PP.QTDERESERVADA,0) QUANTIDADERESERVADAARMAZENADA, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADAAPURADA, 
	                   COALESCE(PP.QTDEVENDIDA,0) QUANTIDADEVENDIDAARMAZENADA, CAST(0 AS NUMERIC(13,3)) QUANTIDADEVENDIDAAPURADA
                  FROM PROMOCAO P
                  JOIN PRODUTOPROMOCAO PP ON PP.RPROMOCAO = P.OID
                  JOIN ITEM IT ON IT.OID = PP.RPROMOCAO
                 WHERE CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE)
                 ORDER BY PP.RPROMOCAO, PP.CODIGOEXTERNO1";
        }
        return sql;
    }

    /// <summary>
    /// Splits on commas, trims entries and drops empty ones, then strips one pair of surrounding
    /// single quotes and turns doubled quotes into one. For example, "'AB', 'O''X',C" gives AB, O'X
    /// and C, and a lone quote stays as is.
    /// </summary>
    private static List<string> _ObterCodigosProdutos(string listaProdutos)
    {
        return listaProdutos
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(codigo => codigo.Length >= 2 && codigo.StartsWith('\'') && codigo.EndsWith('\'')
                ? codigo[1..^1].Replace("''", "'")
                : codigo)
            .ToList();
    }
}
