/*
 * Reads AGRUPAMENTO rows joined with FILIALCAD and FORNECEDOR_R through raw SQL and returns them
 * as AgrupamentoFretePorPesoOutputItem entries. Executar delegates to _ConsultarAgrupamento, which
 * wraps the list from _ListarDadosAgrupamento in a SUCESSO result. Any exception along that path
 * is converted into the returned result instead. No transaction context is used.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.AgrupamentoFrete;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data.Common;

namespace Enterprise.UseCases.AgrupamentoFrete;

public class ObterAgrupamentoFretePorPeso
{

    public ResultadoOperacao<AgrupamentoFretePorPesoOutput> Executar(string condicoes, string ordenacao, EnterpriseDBContext dbContext)
    {
        try
        {

            ResultadoOperacao<AgrupamentoFretePorPesoOutput> resultado;

            resultado = _ConsultarAgrupamento(condicoes, ordenacao, dbContext);

            return resultado;
        }
        catch (Exception ex)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<AgrupamentoFretePorPesoOutput>.Obter(ex);
        }
    }
  
    public ResultadoOperacao<AgrupamentoFretePorPesoOutput> _ConsultarAgrupamento(string condicoes, string ordenacao, EnterpriseDBContext dbContext)
    {
        // The initial empty list is replaced straight away. The query's list is empty, never null,
        // when no row matches.
        List<AgrupamentoFretePorPesoOutputItem> listaDados = new();

        listaDados = _ListarDadosAgrupamento(condicoes, ordenacao, dbContext);

        return new()
        {
            Resultado = new()
            {
                 DadosAgrupamento = listaDados
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO,
        };

    }

    public List<AgrupamentoFretePorPesoOutputItem> _ListarDadosAgrupamento(string condicoes, string ordenacao, EnterpriseDBContext dbContext)
    {
        // A new SqlConnection is created from the context's connection string instead of reusing
        // the context's connection. The using block closes it once the reader has been read
        // through.
        using (var connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
        {
            connection.Open();

            // The fixed WHERE ends in a trailing space and condicoes is appended right after it,
            // so condicoes must be text that continues this WHERE clause, such as a condition
            // starting with AND.
            string sql = @"
                   SELECT AG.OID, AG.RITEM AS OIDFORNECEDOR, FO.RAZAOSOCIAL, FO.IDENTIFICADOR, AG.RGRUPO AS OIDFILIAL, FI.FILIAL, FI.NOME AS FILIALNOME, AG.VALOR 
                     FROM AGRUPAMENTO AG
                     JOIN FILIALCAD FI ON AG.RGRUPO = FI.OID
                     JOIN FORNECEDOR_R FO ON AG.RITEM = FO.OID
                    WHERE AG.RPAPEL = (41442) ";

            // An empty string skips the clause. A null condicoes or ordenacao throws on Length,
            // and Executar's catch turns that into the result.
            if (condicoes.Length > 0)
                sql = sql + condicoes + " ";

            // ordenacao holds only the column list, because ORDER BY is added here; an empty value
            // adds no ORDER BY.
            if (ordenacao.Length > 0)
                sql = sql + "ORDER BY " + ordenacao;

             using (var command = new SqlCommand(sql, connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    List<AgrupamentoFretePorPesoOutputItem> listaDados = new();
                    while (reader.Read())
                    {
                        // The direct casts throw when a column is NULL, which fails the whole
                        // query with the exception result. Only VALOR is read with as decimal?, so
                        // a NULL value there becomes null.
                        var item = new AgrupamentoFretePorPesoOutputItem()
                        {
                            Oid = (int)reader["OID"],
                            OidFornecedor = (int)reader["OIDFORNECEDOR"],
                            RazaoSocial = (string)reader["RAZAOSOCIAL"],
                            Identificador = (string)reader["IDENTIFICADOR"],
                            OidFilial = (int)reader["OIDFILIAL"],
                            Filial = (string)reader["FILIAL"],
                            FilialNome = (string)reader["FILIALNOME"],
                            Valor = reader["VALOR"] as decimal?,                            
                        };

                        listaDados.Add(item);
                    }

                    return listaDados;
                }
            }
        }
    }





}
