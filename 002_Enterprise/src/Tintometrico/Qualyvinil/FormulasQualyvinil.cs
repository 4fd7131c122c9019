/*
 * Loads the formulas of the listed final products and turns each query row into one output item. A
 * single query joins each formula to its own packaging and, where one is registered, to a
 * packaging tied to the formula's product and base. For rows with such a packaging, the item is
 * retargeted to it: the packaging id is added to the formula code and the six colorant quantities
 * are scaled by the ratio of the two contents. ObterFormulas wraps the list in a success result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases;
using Enterprise.UseCases.Tintometrico.Contratos;
using Npgsql;

namespace Enterprise.UseCases.Tintometrico.Qualyvinil{
        public class FormulasQualyvinil : IFormulasQualyvinil<DadosConexaoPostgreInput, ListaFormulaOutput>
        {

            /// <summary>
            /// Always reports SUCESSO; any exception from the connection, the id parsing or the
            /// query propagates to the caller.
            /// </summary>
            public ResultadoOperacao<ListaFormulaOutput> ObterFormulas(DadosConexaoPostgreInput dados)
            {
                return new ResultadoOperacao<ListaFormulaOutput>
                {
                    Resultado  = new ListaFormulaOutput { ListaFormula = _ListarFormulaQualyvinil(dados) },                    
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }

            public List<ListaFormulaOutputItem> _ListarFormulaQualyvinil(DadosConexaoPostgreInput dados)
            {

                using var conexao = new DBPostgreSQL().InicializarConexao(dados);

                List<ListaFormulaOutputItem> listaFormula = new List<ListaFormulaOutputItem>();

                // Same parsing as the color lookup: a null or empty list gives an empty array and
                // no formulas, and a non-numeric entry throws FormatException.
                var produtos = (dados.ListaProdutosFinais ?? "")
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(int.Parse)
                    .ToArray();

                // coalesce turns empty colorant slots into code 0 and quantity 0, so GetInt32 and
                // GetDouble never meet NULL there. Fator is the linked packaging's content divided
                // by the formula packaging's content, rounded to 3 decimals; with no linked
                // packaging, both Embalagem and Fator are 0. Because of the LEFT JOIN, a
                // product/base with several linked packagings produces one row per packaging. A
                // formula packaging whose content is 0 makes PostgreSQL raise a division-by-zero
                // error.
                var sql = @"
                   SELECT F.id, F.Id_padraocor, F.id_subcolecao, F.id_produto, F.id_base, F.id_embalagem Embalagem_Padrao, coalesce(F.corante1,0) corante1, coalesce(F.qtd1,0) qtd1, coalesce(F.corante2,0) corante2, 
                          coalesce(F.qtd2,0) qtd2, coalesce(F.corante3,0) corante3, coalesce(F.qtd3,0) qtd3, coalesce(F.corante4,0) corante4, coalesce(F.qtd4,0) qtd4, coalesce(F.corante5,0) corante5, coalesce(F.qtd5,0) qtd5, 
                          coalesce(F.corante6,0) corante6, coalesce(F.qtd6,0) qtd6, coalesce(EMB.id_embalagem,0) Embalagem, CAST((coalesce(E2.Conteudo,0)/E.Conteudo) AS NUMERIC(15,3)) Fator
                     FROM formula F
                     JOIN Embalagem E ON E.id = F.id_embalagem
                     LEFT JOIN Produto_Base_Embalagem EMB ON F.id_produto = EMB.id_produto AND F.id_base = EMB.id_base
                     LEFT JOIN Embalagem E2 ON E2.id = EMB.id_embalagem   
                    WHERE F.id_Produto = ANY(@produtos) 
                    order by F.id ";



               
                using (var comand = new NpgsqlCommand(sql, conexao))
                {
                    comand.Parameters.AddWithValue("produtos", produtos);

                    var Leitor = comand.ExecuteReader();

                    while (Leitor.Read())
                    {
                        ListaFormulaOutputItem Item = new ListaFormulaOutputItem();

                        // The code ends with "_" so a packaging id can be appended later. For
                        // example, formula 15 gives "15_".
                        Item.CodigoFormula = Leitor.GetInt32(0).ToString().Trim() + "_";
                        Item.SistemaTintometrico = dados.SistemaTintometrico;
                        Item.CodigoCor = Leitor.GetInt32(1).ToString();
                        Item.CodigoColecao = Leitor.GetInt32(2).ToString();
                        Item.CodigoProdutoFinal = Leitor.GetInt32(3).ToString();
                        Item.CodigoBase = Leitor.GetInt32(4).ToString();
                        Item.CodigoEmbalagem = Leitor.GetInt32(5).ToString();
                        Item.CodigoCorante1 = Leitor.GetInt32(6).ToString();
                        Item.QuantidadeCorante1 = Leitor.GetDouble(7);
                        Item.CodigoCorante2 = Leitor.GetInt32(8).ToString();
                        Item.QuantidadeCorante2 = Leitor.GetDouble(9);
                        Item.CodigoCorante3 = Leitor.GetInt32(10).ToString();
                        Item.QuantidadeCorante3 = Leitor.GetDouble(11);
                        Item.CodigoCorante4 = Leitor.GetInt32(12).ToString();
                        Item.QuantidadeCorante4 = Leitor.GetDouble(13);
                        Item.CodigoCorante5 = Leitor.GetInt32(14).ToString();
                        Item.QuantidadeCorante5 = Leitor.GetDouble(15);
                        Item.CodigoCorante6 = Leitor.GetInt32(16).ToString();
                        Item.QuantidadeCorante6 = Leitor.GetDouble(17);
                        Item.NaoCadastrado = " ";

                        // This runs only when the row has a linked packaging. For example, with a
                        // formula packaging of content 3.6, a linked packaging 4 of content 18
                        // gives Fator 5.000. The code becomes "15_4", the packaging becomes "4",
                        // and a colorant quantity of 2.5 becomes 12.5. Without a link, the item
                        // keeps "15_", its original packaging and its quantities.
                        if (Leitor.GetInt32(18) > 0) {
                            Item.CodigoFormula = Item.CodigoFormula + Leitor.GetInt32(18).ToString().Trim();
                            Item.CodigoEmbalagem = Leitor.GetInt32(18).ToString();
                            Item.QuantidadeCorante1 = Item.QuantidadeCorante1 * Leitor.GetDouble(19);                            
                            Item.QuantidadeCorante2 = Item.QuantidadeCorante2 * Leitor.GetDouble(19);
                            Item.QuantidadeCorante3 = Item.QuantidadeCorante3 * Leitor.GetDouble(19);
                            Item.QuantidadeCorante4 = Item.QuantidadeCorante4 * Leitor.GetDouble(19);
                            Item.QuantidadeCorante5 = Item.QuantidadeCorante5 * Leitor.GetDouble(19);
                            Item.QuantidadeCorante6 = Item.QuantidadeCorante6 * Leitor.GetDouble(19);
                         }

                        listaFormula.Add(Item);
                    }

                    Leitor.Close();
                }

                return listaFormula;

            }


        }


}
