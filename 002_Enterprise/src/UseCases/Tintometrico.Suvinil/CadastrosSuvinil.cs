/*
 * Reads the Suvinil tables (Suvinil_Articles, Suvinil_Colorants, Suvinil_Formulas) from the SQL
 * Server database behind the EF context and turns them into flat ListaCadastroOutputItem rows
 * tagged with the requested tinting system. ObterCadastro wraps the list in a successful
 * ResultadoOperacao, and _ObterListaCadastro chooses what to list. It lists master records
 * (packages, bases, colorants, final products, collections) when OpcaoImportacao is "CADASTROS",
 * and colors otherwise. Each listing opens one SqlConnection from the context's connection string,
 * and the _Obter* helpers run their queries one after another on that open connection.
 * ValidarTabelasPreenchidas is a separate check that all three tables hold data.
 */
using Enterprise.DB;
using Enterprise.UseCases.Tintometrico.Contratos;
using GalraRo.Core;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Enterprise.UseCases.Tintometrico.Suvinil
{
    public class CadastrosSuvinil
    {
        /// <summary>
        /// Returns true only when Suvinil_Articles, Suvinil_Colorants and Suvinil_Formulas each
        /// hold at least one row. Each non-empty table contributes one letter ('A', 'C' or 'F') and
        /// UNION removes duplicates, so the result can have at most three rows. For example, if
        /// Suvinil_Colorants is empty, only 'A' and 'F' come back, the count is 2 and the method
        /// returns false.
        /// </summary>
        public Boolean ValidarTabelasPreenchidas(EnterpriseDBContext dbContext)
        {
            using (SqlConnection connec = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                connec.Open();
                string sql = @"SELECT A.TIPOREGISTRO
                              FROM (SELECT DISTINCT 'A' TIPOREGISTRO FROM Suvinil_Articles
                                     UNION
                                    SELECT DISTINCT 'C' TIPOREGISTRO FROM Suvinil_Colorants
                                     UNION
                                    SELECT DISTINCT 'F' TIPOREGISTRO FROM Suvinil_Formulas) A ";
                using (var comando = new SqlCommand(sql, connec))
                {
                    using (SqlDataReader dr = comando.ExecuteReader())
                    {
                        var result = dr.ToListaDinamica(false);
                        Boolean blPreenchidos = result.Count == 3;
                        dr.Close();
                        return blPreenchidos;
                    }
                }
            }
        }

        /// <summary>
        /// Status is always SUCESSO and Erro is always null. Any exception thrown by the queries is
        /// not caught here and reaches the caller.
        /// </summary>
        public ResultadoOperacao<ListaCadastroOutput> ObterCadastro(DadosConexaoPostgreInput dados, EnterpriseDBContext dbContext)
        {
            return new ResultadoOperacao<ListaCadastroOutput>
            {
                Resultado = new ListaCadastroOutput
                {
                    ListaCadastro = _ObterListaCadastro(dados, dbContext)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        public List<ListaCadastroOutputItem> _ObterListaCadastro(DadosConexaoPostgreInput dados, EnterpriseDBContext dbContext)
        {
            // The comparison is exact and case-sensitive. Any other value, including null or
            // "cadastros", goes to the color listing.
            if (dados.OpcaoImportacao == "CADASTROS")
                return _ListarCadastrosSuvinil(dados, dbContext);
            else
                return _ListarFormulasSuvinil(dados, dbContext);
        }

        /// <summary>
        /// The five queries run in sequence on one open connection, and each reader is closed
        /// before the next command executes. SqlClient requires this on a single connection unless
        /// multiple active result sets are enabled. The output order is packages, bases, colorants,
        /// final products, then collections. Each category gets fixed TipoRegistro and
        /// TipoComponente values, and ExigeFundoLoc is 0 for all of them.
        /// </summary>
        public List<ListaCadastroOutputItem> _ListarCadastrosSuvinil(DadosConexaoPostgreInput dados, EnterpriseDBContext dbContext)
        {
            using (SqlConnection con = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                con.Open();
                List<DadosCadastro> listaEmbalagens = _ObterEmbalagens(con);
                List<DadosCadastro> listaBases = _ObterBases(con);
                List<DadosCadastro> listaCorantes = _ObterCorantes(con);
                List<DadosCadastro> listaProdutosFinais = _ObterProdutosFinais(con);
                List<DadosCadastro> listaColecoes = _ObterColecoes(con);
                List<ListaCadastroOutputItem> listaGeral = new List<ListaCadastroOutputItem>();
                foreach (var item in listaEmbalagens)
                {
                    var itemLista = new ListaCadastroOutputItem();
                    itemLista.CodigoExterno = item.CodigoExterno;
                    itemLista.DescricaoNome = item.Descricao;
                    // Only packages carry a capacity. The volume is multiplied by 1000 whatever
                    // Package_unit says, so a volume of 18 becomes 18000.
                    itemLista.Capacidade = item.Capacidade * 1000;
                    itemLista.SistemaTintometrico = dados.SistemaTintometrico;
                    itemLista.TipoRegistro = "EMBALAGEM";
                    itemLista.TipoComponente = " ";
                    itemLista.ExigeFundoLoc = 0;
                    listaGeral.Add(itemLista);
                }

                foreach (var item in listaBases)
                {
                    var itemLista = new ListaCadastroOutputItem();
                    itemLista.CodigoExterno = item.CodigoExterno;
                    itemLista.DescricaoNome = item.Descricao;
                    itemLista.Capacidade = 0;
                    itemLista.SistemaTintometrico = dados.SistemaTintometrico;
                    itemLista.TipoRegistro = "BASE";
                    itemLista.TipoComponente = "B";
                    itemLista.ExigeFundoLoc = 0;
                    listaGeral.Add(itemLista);
                }

                foreach (var item in listaCorantes)
                {
                    var itemLista = new ListaCadastroOutputItem();
                    itemLista.CodigoExterno = item.CodigoExterno;
                    itemLista.DescricaoNome = item.Descricao;
                    itemLista.Capacidade = 0;
                    itemLista.SistemaTintometrico = dados.SistemaTintometrico;
                    itemLista.TipoRegistro = "CORANTE";
                    itemLista.TipoComponente = "C";
                    itemLista.ExigeFundoLoc = 0;
                    listaGeral.Add(itemLista);
                }

                foreach (var item in listaProdutosFinais)
                {
                    var itemLista = new ListaCadastroOutputItem();
                    itemLista.CodigoExterno = item.CodigoExterno;
                    itemLista.DescricaoNome = item.Descricao;
                    itemLista.Capacidade = 0;
                    itemLista.SistemaTintometrico = dados.SistemaTintometrico;
                    itemLista.TipoRegistro = "PRODUTO_FINAL";
                    itemLista.TipoComponente = "P";
                    itemLista.ExigeFundoLoc = 0;
                    listaGeral.Add(itemLista);
                }

                foreach (var item in listaColecoes)
                {
                    var itemLista = new ListaCadastroOutputItem();
                    itemLista.CodigoExterno = item.CodigoExterno;
                    itemLista.DescricaoNome = item.Descricao;
                    itemLista.Capacidade = 0;
                    itemLista.SistemaTintometrico = dados.SistemaTintometrico;
                    itemLista.TipoRegistro = "COLECAO";
                    itemLista.TipoComponente = "G";
                    itemLista.ExigeFundoLoc = 0;
                    listaGeral.Add(itemLista);
                }

                return listaGeral;
            }
        }

        /// <summary>
        /// GROUP BY over all four columns returns one row per distinct package. There is no ORDER
        /// BY, so row order is whatever the server returns. Package_id and Package_name are read
        /// with GetString and Package_volume with GetDecimal, so these columns must have those
        /// types and hold no nulls.
        /// </summary>
        public List<DadosCadastro> _ObterEmbalagens(SqlConnection conexao)
        {
            string sql = @"SELECT Package_id, Package_name, Package_volume, Package_unit 
                              FROM Suvinil_Articles 
                             group by Package_id, Package_name, Package_volume, Package_unit ";

            using (var comando = new SqlCommand(sql, conexao))
            {
                using (SqlDataReader dr = comando.ExecuteReader())
                {
                    List<DadosCadastro> lista = new List<DadosCadastro>();
                    while (dr.Read())
                    {
                        var dadosCadastro = new DadosCadastro();
                        dadosCadastro.CodigoExterno = dr.GetString(0);
                        dadosCadastro.Descricao = dr.GetString(1);
                        dadosCadastro.Capacidade = Convert.ToDouble(dr.GetDecimal(2));
                        // A unit other than "LITERS" (after upper-casing and trimming) is appended
                        // to the description together with the volume as the decimal prints it.
                        // For example, name "Lata", volume 900 and unit "ML" give "Lata 900 ML".
                        // Liter packages keep their bare name.
                        if (dr.GetString(3).ToUpper().Trim() != "LITERS")
                        {
                            dadosCadastro.Descricao = dadosCadastro.Descricao + " " + dr.GetDecimal(2).ToString().Trim() + " " + dr.GetString(3).Trim();
                        }
                        lista.Add(dadosCadastro);
                    }
                    dr.Close();
                    return lista;
                }
            }
        }

        /// <summary>
        /// The code is Product_id and Base_name joined by a dot, not Base_id. For example, product
        /// "101" and base "A" give code "101.A", and with product name "Acrilico" the description
        /// is "Acrilico - Base A". FormulasSuvinil builds CodigoBase in the same format.
        /// </summary>
        public List<DadosCadastro> _ObterBases(SqlConnection conexao)
        {
            string sql = @"SELECT Base_id, Base_name, Product_name, Product_id 
                              FROM Suvinil_Articles 
                             GROUP BY Base_id, Base_name, Product_name, Product_id 
                             Order by Product_name, Base_name ";

            using (var comando = new SqlCommand(sql, conexao))
            {
                using (SqlDataReader dr = comando.ExecuteReader())
                {
                    List<DadosCadastro> lista = new List<DadosCadastro>();
                    while (dr.Read())
                    {
                        var dadosCadastro = new DadosCadastro();
                        dadosCadastro.CodigoExterno = dr.GetString(3).Trim() + "." + dr.GetString(1).Trim();
                        dadosCadastro.Descricao = dr.GetString(2).Trim() + " - Base " + dr.GetString(1).Trim();
                        lista.Add(dadosCadastro);
                    }
                    dr.Close();
                    return lista;
                }
            }
        }

        /// <summary>
        /// Both the code and the description come from Colorant_name. This is the same value
        /// FormulasSuvinil writes into each CodigoCoranteN slot.
        /// </summary>
        public List<DadosCadastro> _ObterCorantes(SqlConnection conexao)
        {
            string sql = @"SELECT Colorant_id, Colorant_name From Suvinil_Colorants order by Colorant_name ";

            using (var comando = new SqlCommand(sql, conexao))
            {
                using (SqlDataReader dr = comando.ExecuteReader())
                {
                    List<DadosCadastro> lista = new List<DadosCadastro>();
                    while (dr.Read())
                    {
                        var dadosCadastro = new DadosCadastro();
                        dadosCadastro.CodigoExterno = dr.GetString(1);
                        dadosCadastro.Descricao = dr.GetString(1);
                        lista.Add(dadosCadastro);
                    }
                    dr.Close();
                    return lista;
                }
            }
        }

        /// <summary>
        /// The trimmed Product_id becomes the code, the same value FormulasSuvinil emits as
        /// CodigoProdutoFinal.
        /// </summary>
        public List<DadosCadastro> _ObterProdutosFinais(SqlConnection conexao)
        {
            string sql = @"SELECT Product_name, Product_id 
                              FROM Suvinil_Articles
                             Group by Product_name, Product_id Order by Product_name ";

            using (var comando = new SqlCommand(sql, conexao))
            {
                using (SqlDataReader dr = comando.ExecuteReader())
                {
                    List<DadosCadastro> lista = new List<DadosCadastro>();
                    while (dr.Read())
                    {
                        var dadosCadastro = new DadosCadastro();
                        dadosCadastro.CodigoExterno = dr.GetString(1).Trim();
                        dadosCadastro.Descricao = dr.GetString(0).Trim();
                        lista.Add(dadosCadastro);
                    }
                    dr.Close();
                    return lista;
                }
            }
        }

        /// <summary>
        /// Collections come from Suvinil_Formulas, not Suvinil_Articles. The id and name are not
        /// trimmed, matching CodigoColecao on the formula side, which is also untrimmed.
        /// </summary>
        public List<DadosCadastro> _ObterColecoes(SqlConnection conexao)
        {
            string sql = @"SELECT Color_group_id, Color_group_name 
                              FROM Suvinil_Formulas 
                             group by Color_group_id, Color_group_name ";

            using (var comando = new SqlCommand(sql, conexao))
            {
                using (SqlDataReader dr = comando.ExecuteReader())
                {
                    List<DadosCadastro> lista = new List<DadosCadastro>();
                    while (dr.Read())
                    {
                        var dadosCadastro = new DadosCadastro();
                        dadosCadastro.CodigoExterno = dr.GetString(0);
                        dadosCadastro.Descricao = dr.GetString(1);
                        lista.Add(dadosCadastro);
                    }
                    dr.Close();
                    return lista;
                }
            }
        }

        /// <summary>
        /// Despite the name, this method returns color records. It outputs one "COR" / "T" item per
        /// row from _ObterCores, and ExigeFundoLoc is taken from that row rather than fixed at 0.
        /// </summary>
        public List<ListaCadastroOutputItem> _ListarFormulasSuvinil(DadosConexaoPostgreInput dados, EnterpriseDBContext dbContext)
        {
            //REGISTRO DE CORES
            using (SqlConnection con = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                con.Open();
                //Obter Cores
                List<DadosCadastro> listaCoresCadastro = _ObterCores(con, dados.ListaProdutosFinais);
                List<ListaCadastroOutputItem> listaCores = new List<ListaCadastroOutputItem>();
                foreach (var item in listaCoresCadastro)
                {
                    var itemLista = new ListaCadastroOutputItem();
                    itemLista.CodigoExterno = item.CodigoExterno;
                    itemLista.DescricaoNome = item.Descricao;
                    itemLista.Capacidade = 0;
                    itemLista.SistemaTintometrico = dados.SistemaTintometrico;
                    itemLista.TipoRegistro = "COR";
                    itemLista.TipoComponente = "T";
                    itemLista.ExigeFundoLoc = item.ExigeFundoLoc;
                    listaCores.Add(itemLista);
                }
                return listaCores;
            }
        }

        public List<DadosCadastro> _ObterCores(SqlConnection conexao, string listaProdutosFinais)
        {
            var produtos = (listaProdutosFinais ?? string.Empty).Split(',')
                .Select(p => p.Trim().Trim('\'').Trim())
                .Where(p => p.Length > 0)
                .ToList();
            var nomesParametros = produtos.Select((p, i) => "@produto" + i).ToList();
            // An empty or null list produces "IN (NULL)", which matches no row, so the result is
            // an empty list instead of a syntax error. Rows are not grouped, so a color appearing
            // in several formula rows is returned once per row.
            var sql = @"SELECT Color_id, Color_name,Color_code, Color_preparatory_fund 
                              FROM Suvinil_Formulas 
                             WHERE Product_id IN (" + (nomesParametros.Count > 0 ? string.Join(", ", nomesParametros) : "NULL") +
                            @")
                             ORDER BY Color_code ";

            using (var comando = new SqlCommand(sql, conexao))
            {
                for (int i = 0; i < produtos.Count; i++)
                    comando.Parameters.AddWithValue(nomesParametros[i], produtos[i]);

                using (SqlDataReader dr = comando.ExecuteReader())
                {
                    List<DadosCadastro> lista = new List<DadosCadastro>();
                    while (dr.Read())
                    {
                        var dadosCadastro = new DadosCadastro();
                        dadosCadastro.CodigoExterno = dr.GetString(0).Trim();
                        dadosCadastro.Descricao = dr.GetString(1).Trim();
                        // Color_preparatory_fund is read as a string, so a null value in that
                        // column throws here before ToInt16 is reached.
                        dadosCadastro.ExigeFundoLoc = dr.GetString(3).Trim().ToInt16();
                        lista.Add(dadosCadastro);
                    }
                    dr.Close();
                    return lista;
                }
            }
        }
    }
}
