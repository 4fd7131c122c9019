/*
 * Reads the formulas of the requested final products from PostgreSQL and returns one
 * ListaFormulaOutputItem per query row, wrapped in a success result. _ListarFormulaRenner joins
 * each formula with its standard packaging and, where a base-packaging link exists, with an
 * alternative packaging and the ratio of the two contents. For rows with an alternative packaging
 * it rescales the six colorant quantities by that ratio and appends the packaging id to the
 * formula code. Exceptions are not caught here and reach the caller.
 */
using Enterprise.UseCases.Tintometrico.Contratos;
using Npgsql;

namespace Enterprise.UseCases.Tintometrico.Renner
{
    public class FormulasRenner : IFormulasRenner<DadosConexaoPostgreInput, ListaFormulaOutput>
    {
        /// <summary>
        /// Status is set to SUCESSO once the listing returns, even when no formula matched and
        /// ListaFormula is empty.
        /// </summary>
        public ResultadoOperacao<ListaFormulaOutput> ObterFormulas(DadosConexaoPostgreInput dados)
        {
            ListaFormulaOutput Saida;
            ResultadoOperacao<ListaFormulaOutput> ret;

            Saida = new ListaFormulaOutput();
            Saida.ListaFormula = _ListarFormulaRenner(dados);

            ret = new ResultadoOperacao<ListaFormulaOutput>()
            {
                Resultado = Saida,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

            return ret;
        }

        public List<ListaFormulaOutputItem> _ListarFormulaRenner(DadosConexaoPostgreInput dados)
        {
            List<ListaFormulaOutputItem> ListaRetorno = new List<ListaFormulaOutputItem>();
          
            DBPostgreSQL db = new DBPostgreSQL();
            using NpgsqlConnection conexao = db.InicializarConexao(dados);

            // Same parsing as in CadastrosRenner._ObterCores: spaces, then single quotes, then
            // spaces are trimmed from each comma-separated code, and a null list becomes one empty
            // code.
            string[] produtos = (dados.ListaProdutosFinais ?? "").Split(',').Select(codigo => codigo.Trim().Trim('\'').Trim()).ToArray();

            // Fator is the alternative packaging content divided by the standard content, cast to
            // four decimals: standard 3.6 and alternative 18 give 5.0000. With no BASE_EMBALAGEM
            // match, Embalagem is null and Fator is 0. A formula with several base-packaging rows
            // yields one row per link. Quantities are coalesced to 0, and rows are ordered by
            // color code.
            string Sql = @"
                   SELECT F.for_codigo_cor as codigocor, F.for_codigoreduzido as codigoproduto, F.for_base as codigobase, F.for_embalagem as Embalagem_Padrao, 
	                      BEM.BEM_ID_EMBALAGEM Embalagem, CAST((coalesce(E2.Emb_Conteudo,0)/E.Emb_Conteudo) AS NUMERIC(18,4)) Fator,
                          F.for_corante1 as corante1, coalesce(F.for_qtd1,0) as qtd1, F.for_corante2 as corante2, coalesce(F.for_qtd2,0) as qtd2, 
	                      F.for_corante3 as corante3, coalesce(F.for_qtd3,0) as qtd3, F.for_corante4 as corante4, coalesce(F.for_qtd4,0) as qtd4, 
	                      F.for_corante5 as corante5, coalesce(F.for_qtd5,0) as qtd5, F.for_corante6 as corante6, coalesce(F.for_qtd6,0) as qtd6
                     FROM formula F
                     JOIN EMBALAGEM E ON E.EMB_ID_EMBALAGEM = F.FOR_EMBALAGEM
                     LEFT JOIN BASE_EMBALAGEM BEM ON F.FOR_CODIGOREDUZIDO = BEM.BEM_CODIGOREDUZIDO AND F.FOR_BASE = BEM.BEM_CODIGO_BASE 
                     LEFT JOIN EMBALAGEM E2 ON BEM.BEM_ID_EMBALAGEM = E2.EMB_ID_EMBALAGEM
                    WHERE F.FOR_CODIGOREDUZIDO = ANY(@produtos)" + "\r\n" +
                   "                    ORDER BY F.for_codigo_cor ";
            
            using (var cmd = new NpgsqlCommand(Sql, conexao))
            {                
                // The code array is bound as a text array parameter and tested with = ANY, so
                // product codes never enter the SQL text.
                cmd.Parameters.AddWithValue("produtos", produtos);

                NpgsqlDataReader dr = cmd.ExecuteReader();
                
                while (dr.Read())
                {
                    ListaFormulaOutputItem L = new ListaFormulaOutputItem();
                    // The formula code starts as the trimmed color code plus "_", for example
                    // "A123_", and stays that way for rows without an alternative packaging.
                    L.CodigoFormula = dr.GetString(0).Trim() + "_";
                    L.SistemaTintometrico = dados.SistemaTintometrico;
                    L.CodigoCor = dr.GetString(0).Trim();
                    L.CodigoProdutoFinal = dr.GetString(1).Trim();
                    L.CodigoBase = dr.GetString(2).Trim();
                    // Column 3 is the standard packaging id; the alternative id and Fator in
                    // columns 4 and 5 are read only in the branch below.
                    L.CodigoEmbalagem = dr.GetInt32(3).ToString();

                    // Columns 6 to 17 alternate colorant code and quantity for slots 1 to 6.
                    L.CodigoCorante1 = dr.GetString(6).Trim();
                    L.QuantidadeCorante1 = dr.GetDouble(7);
                    L.CodigoCorante2 = dr.GetString(8).Trim();
                    L.QuantidadeCorante2 = dr.GetDouble(9);
                    L.CodigoCorante3 = dr.GetString(10).Trim();
                    L.QuantidadeCorante3 = dr.GetDouble(11);
                    L.CodigoCorante4 = dr.GetString(12).Trim();
                    L.QuantidadeCorante4 = dr.GetDouble(13);
                    L.CodigoCorante5 = dr.GetString(14).Trim();
                    L.QuantidadeCorante5 = dr.GetDouble(15);
                    L.CodigoCorante6 = dr.GetString(16).Trim();
                    L.QuantidadeCorante6 = dr.GetDouble(17);

                    L.NaoCadastrado = " ";
                    // IsDBNull must be checked first because GetInt32 throws on a null column;
                    // rows with no linked packaging, or an id of 0 or below, keep the standard
                    // packaging and unscaled quantities.
                    if (!dr.IsDBNull(4) && dr.GetInt32(4) > 0)
                    {
                        // With alternative id 25, "A123_" becomes "A123_25" and CodigoEmbalagem
                        // becomes "25", so each packaging variant of a color gets its own formula
                        // code.
                        L.CodigoFormula = L.CodigoFormula + dr.GetInt32(4).ToString().Trim();
                        L.CodigoEmbalagem = dr.GetInt32(4).ToString();

                        // Quantities are multiplied by Fator: 2.5 with Fator 5.0000 gives 12.5,
                        // and a Fator of 0 from a missing alternative EMBALAGEM row zeroes all
                        // six.
                        L.QuantidadeCorante1 = L.QuantidadeCorante1 * dr.GetDouble(5);
                        L.QuantidadeCorante2 = L.QuantidadeCorante2 * dr.GetDouble(5);
                        L.QuantidadeCorante3 = L.QuantidadeCorante3 * dr.GetDouble(5);
                        L.QuantidadeCorante4 = L.QuantidadeCorante4 * dr.GetDouble(5);
                        L.QuantidadeCorante5 = L.QuantidadeCorante5 * dr.GetDouble(5);
                        L.QuantidadeCorante6 = L.QuantidadeCorante6 * dr.GetDouble(5);
                    }

                    ListaRetorno.Add(L);
                }

                dr.Close();
               
            }

            return ListaRetorno;
        }

    
    }
}
