/*
 * Returns the distinct, non-empty Opcao values found in logOperCad as a success result, sorted by
 * the query itself. The query runs on a new SqlConnection built from the EF context's connection
 * string, not on the context's own connection. Executar turns any exception into a failure result
 * through ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.Application.ContextoOferta.Inputs;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Utils;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Enterprise.UseCases.Opcao
{
    public class ListarOpcoes
    {
        public ResultadoOperacao<ListaOpcoesOutput> Executar(
            EnterpriseDBContext dbContext
        )
        {
            // A failed open or query surfaces here, so callers always get a ResultadoOperacao and
            // never an exception.
            try
            {
                return _ObterOpcoes(dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ListaOpcoesOutput>.Obter(ex);
            }
        }

        private ResultadoOperacao<ListaOpcoesOutput> _ObterOpcoes(EnterpriseDBContext dbContext)
        {
            Log log = new(MethodBase.GetCurrentMethod().Name, null, false, false);

            var connectionString = dbContext.Database.GetDbConnection().ConnectionString;
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                con.Open();

                // GROUP BY gives one row per distinct Opcao, and the ORDER BY fixes the list
                // order, since the loop below appends rows as they arrive.
                string sql = @"SELECT Opcao
                FROM logOperCad
                GROUP BY Opcao
                ORDER BY Opcao";

                SqlCommand cmd = new SqlCommand(sql, con);
                SqlDataReader reader = cmd.ExecuteReader();

                var lista = new List<string>();

                while (reader.Read())
                {
                    // The `as string` cast yields null for a DBNull or non-string column, and the
                    // check below then drops that row.
                    var opcao = reader["Opcao"] as string;

                    if (!string.IsNullOrEmpty(opcao))
                    {
                        // Trimming happens after the emptiness check, so a value made only of
                        // spaces passes the check and is added as "".
                        lista.Add(opcao.Trim());
                    }
                }

                var dadosOutput = new ListaOpcoesOutput
                {
                    Opcoes = lista
                };

                return new ResultadoOperacao<ListaOpcoesOutput>
                {
                    Resultado = dadosOutput,
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
        }
    }
}
