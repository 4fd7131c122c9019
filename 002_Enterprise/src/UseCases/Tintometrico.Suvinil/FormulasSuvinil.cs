/*
 * Builds the Suvinil formula list for the final products named in ListaProdutosFinais. Each
 * formula row is joined with every Suvinil_Articles package of the same product and base, giving
 * one ListaFormulaOutputItem per formula and package pair. Colorant amounts are scaled by the
 * ratio of that package's volume to the formula's own package volume. ObterFormulas wraps the list
 * in a successful ResultadoOperacao. The product-list parsing and the code formats for products,
 * bases, collections and colorants match those in CadastrosSuvinil, so the formula items refer to
 * the same codes as the master records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Enterprise.DB;
using Enterprise.UseCases.Tintometrico.Contratos;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Tintometrico.Suvinil
{
    public class FormulasSuvinil
    {
        /// <summary>
        /// Status is always SUCESSO and Erro is null. Database or cast exceptions are not caught
        /// here and reach the caller.
        /// </summary>
        public ResultadoOperacao<ListaFormulaOutput> ObterFormulas(DadosConexaoPostgreInput dados, EnterpriseDBContext dbContext)
        {
            return new ResultadoOperacao<ListaFormulaOutput>
            {
                Resultado = new ListaFormulaOutput
                {
                    ListaFormula = _ListarFormulaSuvinil(dados, dbContext)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Opens its own connection from the context's connection string and reads each joined row
        /// by column ordinal. Any change to the SELECT column order shifts the indexes used below.
        /// </summary>
        public List<ListaFormulaOutputItem> _ListarFormulaSuvinil(DadosConexaoPostgreInput dados, EnterpriseDBContext dbContext)
        {
            //FORMULAS
            using (SqlConnection con = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                con.Open();
                // This is the same parsing as CadastrosSuvinil._ObterCores. Entries are trimmed,
                // stripped of surrounding single quotes and bound as @produto0, @produto1 and so
                // on. An empty or null list becomes "IN (NULL)" and returns no formulas.
                var produtos = (dados.ListaProdutosFinais ?? string.Empty).Split(',')
                    .Select(p => p.Trim().Trim('\'').Trim())
                    .Where(p => p.Length > 0)
                    .ToList();
                var nomesParametros = produtos.Select((p, i) => "@produto" + i).ToList();
                // Column ordinals are as follows. 0 is Id, 1 is Product_id, 4 is Base_name, 5 and
                // 6 are the formula's package id and name, and 9 and 11 are the collection and
                // color ids. Columns 15 to 42 hold fourteen colorant name/ml pairs, 43 and 44 hold
                // the article's package id and name, and 47 holds Fator. Fator is article volume
                // divided by formula volume, rounded to four decimals. For example, a formula for
                // 3.6 applied to an 18 package gives 5.0000, and applied to a 0.9 package gives
                // 0.2500.
                string sql = @"
                SELECT F.Id, F.Product_id, F.Product_name, F.Base_id, F.Base_name, F.Package_id AS CodEmbalagemPadrao, 
                       F.Package_name as NomeEmbalagemPadrao, F.Package_volume as VolumePadrao, F.Package_unit as UnidadePadrao, 
	                   F.Color_group_id, F.Color_group_name, F.Color_id, F.Color_name, F.Color_code, F.Color_preparatory_fund, 
	                   F.Colorant_name_01, F.Colorant_ml_01, F.Colorant_name_02, F.Colorant_ml_02, F.Colorant_name_03, F.Colorant_ml_03, 
	                   F.Colorant_name_04, F.Colorant_ml_04, F.Colorant_name_05, F.Colorant_ml_05, F.Colorant_name_06, F.Colorant_ml_06, 
	                   F.Colorant_name_07, F.Colorant_ml_07, F.Colorant_name_08, F.Colorant_ml_08, F.Colorant_name_09, F.Colorant_ml_09, 
	                   F.Colorant_name_10, F.Colorant_ml_10, F.Colorant_name_11, F.Colorant_ml_11, F.Colorant_name_12, F.Colorant_ml_12, 
	                   F.Colorant_name_13, F.Colorant_ml_13, F.Colorant_name_14, F.Colorant_ml_14, A.Package_id AS CodEmbalagem, 
                       A.Package_name as NomeEmbalagem, A.Package_volume as Volume, A.Package_unit as Unidade, 
	                   CAST(A.Package_volume/F.Package_volume AS Numeric(18,4)) as Fator    
                  FROM Suvinil_Formulas F
                  JOIN Suvinil_Articles A ON (A.Product_id = F.Product_id AND A.Base_id = F.Base_id) 
                 WHERE F.Product_id IN (" + (nomesParametros.Count > 0 ? string.Join(", ", nomesParametros) : "NULL") +
                            @")
                 ORDER BY F.Product_name, F.Color_code ";

                using (var comando = new SqlCommand(sql, con))
                {
                    for (int i = 0; i < produtos.Count; i++)
                        comando.Parameters.AddWithValue(nomesParametros[i], produtos[i]);

                    using (SqlDataReader dr = comando.ExecuteReader())
                    {
                        List<ListaFormulaOutputItem> lista = new List<ListaFormulaOutputItem>();
                        while (dr.Read())
                        {
                            // The default package is recognized by comparing trimmed package
                            // names, not ids. When the names match, the formula's own package id
                            // is used, otherwise the article's package id. For example, formula Id
                            // 57 with a matching name and default id "P1" gets CodigoFormula
                            // "57_P1".
                            Boolean blEmbalagemPadrao = dr.GetString(6).Trim() == dr.GetString(44).Trim();

                            var itemFormula = new ListaFormulaOutputItem();
                            itemFormula.CodigoFormula = dr.GetInt32(0).ToString() + "_";
                            if (blEmbalagemPadrao)
                                itemFormula.CodigoFormula = itemFormula.CodigoFormula + dr.GetString(5).Trim();
                            else
                                itemFormula.CodigoFormula = itemFormula.CodigoFormula + dr.GetString(43).Trim();
                            itemFormula.SistemaTintometrico = dados.SistemaTintometrico;
                            itemFormula.CodigoCor = dr.GetString(11).Trim();
                            // Collection codes are not trimmed, matching _ObterColecoes.
                            // CodigoBase is Product_id "." Base_name, the same format as
                            // _ObterBases, for example "101.A".
                            itemFormula.CodigoColecao = dr.GetString(9).ToString();
                            itemFormula.CodigoProdutoFinal = dr.GetString(1).Trim();
                            itemFormula.CodigoBase = dr.GetString(1).Trim() + "." + dr.GetString(4).Trim();
                            itemFormula.CodigoEmbalagem = dr.GetString(5).Trim();
                            if (!blEmbalagemPadrao)
                                itemFormula.CodigoEmbalagem = dr.GetString(43).Trim();
                            itemFormula.NaoCadastrado = " ";
                            // A colorant slot is filled only when its name column is not null, and
                            // the other slots keep their default values. The amount is the formula
                            // ml times Fator, computed in decimal before conversion to double. For
                            // example, 12.5 ml with Fator 5.0000 gives 62.5. A null ml beside a
                            // non-null name makes GetDecimal throw.
                            if (!dr.IsDBNull(15))
                            {
                                itemFormula.CodigoCorante1 = dr.GetString(15).Trim();
                                itemFormula.QuantidadeCorante1 = (double)(dr.GetDecimal(16) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(17))
                            {
                                itemFormula.CodigoCorante2 = dr.GetString(17).Trim();
                                itemFormula.QuantidadeCorante2 = (double)(dr.GetDecimal(18) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(19))
                            {
                                itemFormula.CodigoCorante3 = dr.GetString(19).Trim();
                                itemFormula.QuantidadeCorante3 = (double)(dr.GetDecimal(20) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(21))
                            {
                                itemFormula.CodigoCorante4 = dr.GetString(21).Trim();
                                itemFormula.QuantidadeCorante4 = (double)(dr.GetDecimal(22) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(23))
                            {
                                itemFormula.CodigoCorante5 = dr.GetString(23).Trim();
                                itemFormula.QuantidadeCorante5 = (double)(dr.GetDecimal(24) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(25))
                            {
                                itemFormula.CodigoCorante6 = dr.GetString(25).Trim();
                                itemFormula.QuantidadeCorante6 = (double)(dr.GetDecimal(26) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(27))
                            {
                                itemFormula.CodigoCorante7 = dr.GetString(27).Trim();
                                itemFormula.QuantidadeCorante7 = (double)(dr.GetDecimal(28) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(29))
                            {
                                itemFormula.CodigoCorante8 = dr.GetString(29).Trim();
                                itemFormula.QuantidadeCorante8 = (double)(dr.GetDecimal(30) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(31))
                            {
                                itemFormula.CodigoCorante9 = dr.GetString(31).Trim();
                                itemFormula.QuantidadeCorante9 = (double)(dr.GetDecimal(32) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(33))
                            {
                                itemFormula.CodigoCorante10 = dr.GetString(33).Trim();
                                itemFormula.QuantidadeCorante10 = (double)(dr.GetDecimal(34) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(35))
                            {
                                itemFormula.CodigoCorante11 = dr.GetString(35).Trim();
                                itemFormula.QuantidadeCorante11 = (double)(dr.GetDecimal(36) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(37))
                            {
                                itemFormula.CodigoCorante12 = dr.GetString(37).Trim();
                                itemFormula.QuantidadeCorante12 = (double)(dr.GetDecimal(38) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(39))
                            {
                                itemFormula.CodigoCorante13 = dr.GetString(39).Trim();
                                itemFormula.QuantidadeCorante13 = (double)(dr.GetDecimal(40) * dr.GetDecimal(47));
                            }
                            if (!dr.IsDBNull(41))
                            {
                                itemFormula.CodigoCorante14 = dr.GetString(41).Trim();
                                itemFormula.QuantidadeCorante14 = (double)(dr.GetDecimal(42) * dr.GetDecimal(47));
                            }
                            // Items keep the query order, which is by product name and then color
                            // code, with one entry per matching package.
                            lista.Add(itemFormula);
                        }
                        dr.Close();
                        return lista;
                    }
                }
            }
        }
    }
}
