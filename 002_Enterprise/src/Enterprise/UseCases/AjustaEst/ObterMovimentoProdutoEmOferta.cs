/*
 * Reports the reserved and sold quantities of each product in every promotion whose end date has
 * not passed, optionally limited to one filial and a list of product codes. Executar validates the
 * filters, builds parameterized SQL through _ObterSqlMovimentoProdutosOferta, runs it and maps
 * each row to a MovimentoProdutosEmOfertaOutPutItem. _SepararProdutos is called both when building
 * the SQL and when binding values, and the two calls must yield the same sequence for each
 * @Produto placeholder to get its value. Invalid filters give an E000A result, and any exception
 * gives an exception result.
 */
using Enterprise.DB;
using Enterprise.UseCases.AjustaEst.Contratos;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;

namespace Enterprise.UseCases.AjustaEst;

public class ObterMovimentoProdutoEmOferta
{

    /// <summary>
    /// No transaction context is taken, since the work is a single read through its own connection.
    /// </summary>
    public ResultadoOperacao<MovimentoProdutosEmOfertaOutPut> Executar(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {
            ResultadoValidacao<string> resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

            if (resultadoValidacao.DadosValidos)
            {
                return _ContinuarAposValidacoes(filtros, dbContext);
            }
            else
            {
                // On invalid filters Resultado is null rather than an empty output, so callers
                // must check Status before reading the list.
                return new()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new()
                        {
                            { "%mensagem", resultadoValidacao.Mensagem }
                        })
                    }
                };
            }
        }
        catch (Exception ex)
        {
            // Exceptions from validation, SQL building, the query or the row casts all end here
            // and become the returned result.
            return Utils.ObterResultadoOperacaoParaExcecao<MovimentoProdutosEmOfertaOutPut>.Obter(ex);
        }
    }

    public ResultadoValidacao<string> _ExecutarValidacoes(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
    {
        PipelineValidacoes<string> pipelineValidacoes = new ();

        // A filter is checked only when its ListarTodos flag is false. With both flags true, no
        // rule is added to the pipeline.
        if (!filtros.ListarTodasFiliais)
            pipelineValidacoes.Adicionar(_ => filtros.CodigoFilial.Length > 0, "Filial deve ser informada");

        if (!filtros.ListarTodosProdutos)
            pipelineValidacoes.Adicionar(_ => filtros.ListaProdutos.Length > 0, "Produtos devem ser informados");

        return pipelineValidacoes.Executar();
    }

    public ResultadoOperacao<MovimentoProdutosEmOfertaOutPut> _ContinuarAposValidacoes(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
    {
        // An empty string means no filter, because _ObterSqlMovimentoProdutosOferta adds a
        // condition only for non-empty values. A true ListarTodos flag therefore overrides
        // whatever was sent in the matching field.
        string listaProdutos = filtros.ListarTodosProdutos ? "" : filtros.ListaProdutos;
        string codigoFilial = filtros.ListarTodasFiliais ? "" : filtros.CodigoFilial;
        List<MovimentoProdutosEmOfertaOutPutItem> listaMovimentoProdutosOferta = new();

        listaMovimentoProdutosOferta = _ListarMovimentoProdutosEmOferta(codigoFilial, listaProdutos, dbContext);
                                
        return new ResultadoOperacao<MovimentoProdutosEmOfertaOutPut>()
        {
            Resultado = new()
            { 
                ListaMovimentoProdutosOferta = listaMovimentoProdutosOferta
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

    public List<MovimentoProdutosEmOfertaOutPutItem> _ListarMovimentoProdutosEmOferta(string codigofilial, string listaProdutos, EnterpriseDBContext dbContext)
    {
        // The connection is disposed by the using block after the reader has been read to the end
        // and the list returned.
        using (var connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
        {
            connection.Open();
            // The SQL text is built before the command because the length of its IN list depends
            // on how many products the split yields.
            string sql = _ObterSqlMovimentoProdutosOferta(codigofilial, listaProdutos);
            using (var command = new SqlCommand(sql, connection))
            {
                // @CodigoFilial is bound even when the text has no filial condition, so its value
                // only matters when CodigoFilial was non-empty.
                command.Parameters.AddWithValue("@CodigoFilial", codigofilial ?? "");
                // This is the same split as in _ObterSqlMovimentoProdutosOferta, so index i here
                // matches placeholder @Produto{i} there. For example, "'A1', 'B2'" binds @Produto0
                // = A1 and @Produto1 = B2.
                string[] produtos = _SepararProdutos(listaProdutos);
                for (int i = 0; i < produtos.Length; i++)
                    command.Parameters.AddWithValue($"@Produto{i}", produtos[i]);

                using (var reader = command.ExecuteReader())
                {
                    List<MovimentoProdutosEmOfertaOutPutItem> resultado = new ();
                    while (reader.Read())
                    {
                        // The casts require OIDPROMOCAO and CODIGOPRODUTO to be non-NULL and both
                        // quantities to arrive as decimal. A NULL throws InvalidCastException,
                        // which Executar turns into the exception result.
                        var item = new MovimentoProdutosEmOfertaOutPutItem()
                        {
                            OidPromocao = (int)reader["OIDPROMOCAO"],
                            CodigoProduto = (string)reader["CODIGOPRODUTO"],
                            QuantidadeReservada = (decimal)reader["QUANTIDADERESERVADA"],
                            QuantidadeVendida = (decimal)reader["QUANTIDADEVENDIDA"],
                        };

                        resultado.Add(item);
                    }

                    return resultado;
                }
            }
        }
    }

    /// <summary>
    /// Static and deterministic, so both callers get identical arrays for the same input.
    /// </summary>
    private static string[] _SepararProdutos(string listaProdutos)
    {
        // Null or empty input yields no products, so no @Produto parameter is bound.
        if (string.IsNullOrEmpty(listaProdutos))
            return Array.Empty<string>();

        // Entries are split on commas, trimmed, and empty ones dropped, then leading and trailing
        // single quotes are removed. Both "A1,B2" and "'A1', 'B2'" therefore give A1 and B2.
        return listaProdutos.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(p => p.Trim('\''))
            .ToArray();
    }

    /// <summary>
    /// Builds only the query text, with placeholders instead of values. Each branch compares
    /// CAST(P.TERMINO AS DATE) with CAST(GETDATE() AS DATE), which drops the time part, so a
    /// promotion ending today is still included.
    /// </summary>
    public string _ObterSqlMovimentoProdutosOferta(string CodigoFilial, string listaProdutos)
    {
        string sql;
        string condicaoSql = "";

        // Both conditions use the IT alias, which every UNION branch defines (ITEMCLICAD in the
        // first, ITNFSAICAD in the rest), so one condicaoSql string fits all five branches.
        if (CodigoFilial.Length > 0)
            condicaoSql = condicaoSql + " AND IT.FILIAL = @CodigoFilial";

        // Two products, for example, give " AND IT.CODPRO IN (@Produto0, @Produto1)". Because the
        // same names repeat in all five branches, each bound parameter serves every occurrence.
        if (listaProdutos.Length > 0)            
            condicaoSql = condicaoSql + $" AND IT.CODPRO IN ({string.Join(", ", _SepararProdutos(listaProdutos).Select((_, i) => $"@Produto{i}"))})";


        // Each branch fills one quantity column and sets the other to CAST(0 AS NUMERIC(13,3)) so
        // the UNION ALL columns line up. The first branch sums ITEMCLICAD items with SITFAT = 0
        // and RESERVA = 'S'. The second and third sum ITNFSAICAD items, for ATUALIZ 1, and for
        // ATUALIZ 0 with ATUAITEM 1 and a non-blank SITUACAONFE. The last two subtract ITNFENTCAD
        // items that point back to an exit item through NUMORDDEV and itemdev.
        sql = $@"
            SELECT A.OIDPROMOCAO, A.CODIGOPRODUTO, SUM(A.QUANTIDADERESERVADA) QUANTIDADERESERVADA, SUM(A.QUANTIDADEVENDIDA) QUANTIDADEVENDIDA
              FROM (SELECT PP.RPROMOCAO OIDPROMOCAO, IT.CODPRO CODIGOPRODUTO, SUM(IT.QUANT) QUANTIDADERESERVADA, CAST(0 AS NUMERIC(13,3)) QUANTIDADEVENDIDA
                      FROM PROMOCAO P
                      JOIN PRODUTOPROMOCAO PP ON P.OID = PP.RPROMOCAO
                      JOIN ITEMCLICAD IT ON PP.CODIGOEXTERNO1 = IT.codpro 
                      JOIN ITEMCLICOMPLEMENTO ITC ON IT.NUMPED = ITC.NUMPED AND  IT.ITEM = ITC.RITEM AND PP.RPROMOCAO = ITC.ITEMOFERTA 
                      WHERE CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE) {condicaoSql}
                        AND IT.SITFAT = 0
                        AND IT.RESERVA = 'S'
                      GROUP BY PP.RPROMOCAO, IT.CODPRO
                      UNION ALL
                    SELECT PP.RPROMOCAO OIDPROMOCAO, IT.CODPRO CODIGOPRODUTO, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADA, SUM(IT.QUANT) QUANTIDADEVENDIDA
                      FROM PROMOCAO P
                      JOIN PRODUTOPROMOCAO PP ON P.OID = PP.RPROMOCAO
                      JOIN ITNFSAICAD IT ON PP.CODIGOEXTERNO1 = IT.codpro 
                      JOIN ITNFSAICOMPLEMENTO ITC ON IT.NUMORD = ITC.NUMORD AND IT.ITEM = ITC.ITEM AND PP.RPROMOCAO = ITC.ITEMOFERTA 
                      JOIN NFSAIDACAD NF ON IT.NUMORD = NF.NUMORD
                      WHERE NF.ATUALIZ = 1 AND NF.dtcancel IS NULL AND NF.Tpo NOT LIKE '9%'
                        AND CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE) {condicaoSql}
                      GROUP BY PP.RPROMOCAO, IT.CODPRO
                      UNION ALL
                    SELECT PP.RPROMOCAO OIDPROMOCAO, IT.CODPRO CODIGOPRODUTO, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADA, SUM(IT.QUANT) QUANTIDADEVENDIDA
                      FROM PROMOCAO P
                      JOIN PRODUTOPROMOCAO PP ON P.OID = PP.RPROMOCAO
                      JOIN ITNFSAICAD IT ON PP.CODIGOEXTERNO1 = IT.codpro 
                      JOIN ITNFSAICOMPLEMENTO ITC ON IT.NUMORD = ITC.NUMORD AND IT.ITEM = ITC.ITEM AND PP.RPROMOCAO = ITC.ITEMOFERTA 
                      JOIN NFSAIDACAD NF ON IT.NUMORD = NF.NUMORD
                      JOIN COMPLEMENTONFSAIDA CPL ON CPL.NUMORD = NF.NUMORD
                      WHERE NF.ATUALIZ = 0 AND IT.ATUAITEM = 1 AND NF.dtcancel IS NULL AND NF.Tpo NOT LIKE '9%'
                        AND CPL.SITUACAONFE <> ' '
                        AND CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE) {condicaoSql}
                      GROUP BY PP.RPROMOCAO, IT.CODPRO
                      UNION ALL
                    SELECT PP.RPROMOCAO OIDPROMOCAO, IT.CODPRO CODIGOPRODUTO, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADA, SUM(ITE.QUANT * (-1)) QUANTIDADEVENDIDA
                      FROM PROMOCAO P
                      JOIN PRODUTOPROMOCAO PP ON P.OID = PP.RPROMOCAO
                      JOIN ITNFSAICAD IT ON PP.CODIGOEXTERNO1 = IT.codpro 
                      JOIN ITNFSAICOMPLEMENTO ITC ON IT.NUMORD = ITC.NUMORD AND IT.ITEM = ITC.ITEM AND PP.RPROMOCAO = ITC.ITEMOFERTA 
                      JOIN NFSAIDACAD NF ON IT.NUMORD = NF.NUMORD
                      JOIN ITNFENTCAD ITE ON ITE.NUMORDDEV = IT.NUMORD AND ITE.itemdev = IT.ITEM
                      JOIN NFENTRACAD NFE ON NFE.NUMORD = ITE.NUMORD AND NFE.ATUALIZ = 1 AND NFE.DTCANCEL IS NULL
                      WHERE NF.ATUALIZ = 1 AND NF.dtcancel IS NULL AND NF.Tpo NOT LIKE '9%'
                        AND CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE) {condicaoSql}
                      GROUP BY PP.RPROMOCAO, IT.CODPRO
                      UNION ALL
                    SELECT PP.RPROMOCAO OIDPROMOCAO, IT.CODPRO CODIGOPRODUTO, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADA, SUM(ITE.QUANT * (-1)) QUANTIDADEVENDIDA
                      FROM PROMOCAO P
                      JOIN PRODUTOPROMOCAO PP ON P.OID = PP.RPROMOCAO
                      JOIN ITNFSAICAD IT ON PP.CODIGOEXTERNO1 = IT.codpro 
                      JOIN ITNFSAICOMPLEMENTO ITC ON IT.NUMORD = ITC.NUMORD AND IT.ITEM = ITC.ITEM AND PP.RPROMOCAO = ITC.ITEMOFERTA 
                      JOIN NFSAIDACAD NF ON IT.NUMORD = NF.NUMORD
                      JOIN ITNFENTCAD ITE ON ITE.NUMORDDEV = IT.NUMORD AND ITE.itemdev = IT.ITEM AND ITE.ATUAITEM = 1
                      JOIN NFENTRACAD NFE ON NFE.NUMORD = ITE.NUMORD AND NFE.ATUALIZ = 0 AND NFE.DTCANCEL IS NULL
                      JOIN COMPLEMENTONFENTRA CPL ON CPL.NUMORD = NFE.NUMORD AND CPL.SITUACAONFE <> ' '
                      WHERE NF.ATUALIZ = 1 AND NF.dtcancel IS NULL AND NF.Tpo NOT LIKE '9%'
                        AND CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE) {condicaoSql}                        
                      GROUP BY PP.RPROMOCAO, IT.CODPRO) A
              GROUP BY A.OIDPROMOCAO, A.CODIGOPRODUTO
              ORDER BY A.OIDPROMOCAO, A.CODIGOPRODUTO";

        // The outer query sums the branch rows per promotion and product. For example, 5 reserved,
        // 8 from the second branch and -2 from the fourth give QUANTIDADERESERVADA 5 and
        // QUANTIDADEVENDIDA 6, with rows ordered by promotion and then product.
        return sql;
    }
}
