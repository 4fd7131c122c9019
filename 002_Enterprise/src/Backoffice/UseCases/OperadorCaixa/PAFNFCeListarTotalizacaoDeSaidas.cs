/*
 * Sums valcontab of model 65 sales notes per customer CGC for one branch and a date range,
 * optionally narrowed to a single CNPJ. Executar delegates to ObterNoBanco and converts any
 * exception into a failure result. The CNPJ clause is spliced into the SQL and its @Cnpj parameter
 * is added under the same IsNullOrEmpty test, so the placeholder and the parameter are always
 * present together. Rows with an update flag of 0, a cancellation date or a blank CGC are
 * excluded.
 */
using Enterprise.DB;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Logging;
using Enterprise.Utils;

namespace Enterprise.UseCases.OperadorCaixa
{
    public class PAFNFCeListarTotalizacaoDeSaidas
    {
        public ResultadoOperacao<PAFNFCeListarTotalizacaoDeSaidasOutput> Executar(
            string CodigoFilial,
            string Cnpj,
            DateTime DataInicial,
            DateTime DataFinal,
            EnterpriseDBContext dbContext
            )
        {
            try
            {
                return ObterNoBanco(CodigoFilial, Cnpj, DataInicial, DataFinal, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<PAFNFCeListarTotalizacaoDeSaidasOutput>.Obter(ex);
            }
        }

            

        public ResultadoOperacao<PAFNFCeListarTotalizacaoDeSaidasOutput> ObterNoBanco(
            string CodigoFilial,
            string Cnpj,
            DateTime DataInicial,
            DateTime DataFinal,
            EnterpriseDBContext dbContext
            )
        {
            var clausulaCnpj = string.Empty;
            if (string.IsNullOrEmpty(Cnpj))
            {
                clausulaCnpj = "";
            }
            else
            {
                // Dots, dashes and slashes are removed from the stored CGC before comparing, so a
                // digits-only @Cnpj matches a formatted value: "12.345.678/0001-90" compares as
                // "12345678000190".
                clausulaCnpj = "AND REPLACE(REPLACE(REPLACE(CNF.CGC, '.', ''), '-', ''), '/', '') = @Cnpj";
            }

           
                // The invariant culture keeps the yyyyMMdd text in ASCII digits whatever the
                // thread culture is, and the time of day is dropped.
                var DataInicialStr = DataInicial.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                var DataFinalStr = DataFinal.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                // Grouping is on the raw CGC, so one document stored with two different
                // formattings produces two rows even though the filter above matches both.
                var sql = $@"SELECT CNF.CGC IDENTIFICADOR, SUM(NF.valcontab) AS TOTALSAIDAS
                                                FROM NFSAIDACAD NF 
                                                JOIN COMPLNFFAT CNF ON CNF.NUMORD = NF.NUMORD 
                                                WHERE Filial = @CodigoFilial
                                                  AND DTEMIS >= @DataInicial
                                                  AND DTEMIS <  @DataFinal
                                                  AND ModeloNF = '65' 
                                                  {clausulaCnpj}
                                                  AND atualiz <> 0 
                                                  AND dtcancel is null 
                                                  AND CNF.CGC <> ' ' 
                                                GROUP BY CNF.CGC";

                var listaTotalizacaoSaida = new List<TotalizacaoSaidasOutput>();

                var connectionString = dbContext.Database.GetDbConnection().ConnectionString;
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    con.Open();

                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        // A null branch code is sent as an empty string, which matches only rows
                        // whose Filial equals that empty value.
                        cmd.Parameters.AddWithValue("@CodigoFilial", CodigoFilial ?? "");
                        cmd.Parameters.AddWithValue("@DataInicial", DataInicialStr);
                        cmd.Parameters.AddWithValue("@DataFinal", DataFinalStr);
                        if (!string.IsNullOrEmpty(Cnpj))
                        {
                            cmd.Parameters.AddWithValue("@Cnpj", Cnpj);
                        }

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                listaTotalizacaoSaida.Add(new TotalizacaoSaidasOutput
                                {
                                    Cnpj = (reader["IDENTIFICADOR"]?.ToString() ?? ""),
                                    TotalSaidas = Convert.ToDecimal(reader["TOTALSAIDAS"])
                                });
                            }
                        }
                    }
                }

                // When no row matches, TotalSaidas is an empty list rather than null.
                return new ResultadoOperacao<PAFNFCeListarTotalizacaoDeSaidasOutput>
                {
                    Resultado = new PAFNFCeListarTotalizacaoDeSaidasOutput
                    {
                        TotalSaidas = listaTotalizacaoSaida,
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            
        }
    }
}
