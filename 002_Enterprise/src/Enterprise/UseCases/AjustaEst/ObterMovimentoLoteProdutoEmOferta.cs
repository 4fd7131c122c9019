/*
 * Lists the reserved and sold quantities of each promotion, product and internal lot, for
 * promotions whose end date is today or later, optionally narrowed to one branch and a set of
 * products. Executar runs the filter checks first, and only then does _ContinuarAposValidacoes
 * query the database. That method turns the "list all" flags into empty strings, which
 * _ListarMovimentoLoteProdutosEmOferta and _ObterSqlMovimentoLoteProdutosOferta both read as "no
 * filter". The SQL text and the command parameters are built in separate places, but both split
 * the product list with _SepararProdutos, so the @Produto placeholders and the added parameters
 * match by index.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json.Serialization;
using Enterprise.UseCases.AjustaEst;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.AjustaEst.Contratos;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Microsoft.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.AjustaEst
{
    /// <summary>
    /// Wrapper for the item list, filled in the order the query returns rows: by promotion, then
    /// product, then lot.
    /// </summary>
    public record MovimentoLoteProdutosEmOfertaOutPut
    {
        public List<MovimentoLoteProdutosEmOfertaOutPutItem> ListaMovimentoLoteProdutosOferta { get; set; }
    }
    /// <summary>
    /// One row of the outer grouped query, so each combination of OidPromocao, CodigoProduto and
    /// LoteInterno appears at most once in a result.
    /// </summary>
    public record MovimentoLoteProdutosEmOfertaOutPutItem
    {
        public int OidPromocao { get; set; }
        public string CodigoProduto { get; set; }
        public string LoteInterno { get; set; }
        /// <summary>
        /// Sum of RESERVALOTE quantities from the reservation branch; zero when the lot only had
        /// invoice movements.
        /// </summary>
        public decimal QuantidadeReservada { get; set; }
        /// <summary>
        /// Sum of the four invoice branches, each of which multiplies its quantity by -1 before
        /// summing; zero when the lot only had reservations.
        /// </summary>
        public decimal QuantidadeVendida { get; set; }
    }

    public class ObterMovimentoLoteProdutoEmOferta
    {
        /// <summary>
        /// A failed validation yields Status ERRO with code E000A, whose message comes from
        /// ObterMensagemErro with the validation message passed under the %mensagem key. Any
        /// exception, including database errors raised while reading, is turned into a result by
        /// ObterResultadoOperacaoParaExcecao rather than propagated.
        /// </summary>
        public ResultadoOperacao<MovimentoLoteProdutosEmOfertaOutPut> Executar(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacoes = _ExecutarValidacoes(filtros, dbContext);

                return resultadoValidacoes.DadosValidos
                    ? _ContinuarAposValidacoes(filtros, dbContext)
                    : new ResultadoOperacao<MovimentoLoteProdutosEmOfertaOutPut>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacoes.Mensagem } }) }
                    };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<MovimentoLoteProdutosEmOfertaOutPut>.Obter(ex);
            }
        }

        /// <summary>
        /// Rules are registered only for the filters in use, so with ListarTodasFiliais and
        /// ListarTodosProdutos both true the pipeline runs with no rules.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
        {
            var pipelineValidacoes = new PipelineValidacoes<string>();

            if (!filtros.ListarTodasFiliais)
            {
                // Only checks that the branch code is non-empty; its value is checked by nothing
                // here.
                pipelineValidacoes.Adicionar(_ => filtros.CodigoFilial.Length > 0, "Filial deve ser informada");
            }

            if (!filtros.ListarTodosProdutos)
            {
                pipelineValidacoes.Adicionar(_ => filtros.ListaProdutos.Length > 0, "Produtos devem ser informados");
            }

            return pipelineValidacoes.Executar();
        }

        /// <summary>
        /// Called only after validation passed, so an active filter here has a non-empty value.
        /// </summary>
        public ResultadoOperacao<MovimentoLoteProdutosEmOfertaOutPut> _ContinuarAposValidacoes(ParametrosListarOfertaInput filtros, EnterpriseDBContext dbContext)
        {
            // Empty string is the "no filter" marker: both downstream methods skip the condition
            // and its parameters when Length is 0, so a true flag overrides any value in the
            // matching field.
            var listaProdutos = filtros.ListarTodosProdutos ? "" : filtros.ListaProdutos;
            var codigofilial = filtros.ListarTodasFiliais ? "" : filtros.CodigoFilial;

            var itens = new List<MovimentoLoteProdutosEmOfertaOutPutItem>();
            itens = _ListarMovimentoLoteProdutosEmOferta(codigofilial, listaProdutos, dbContext);

            return new ResultadoOperacao<MovimentoLoteProdutosEmOfertaOutPut>
            {
                Resultado = new MovimentoLoteProdutosEmOfertaOutPut { ListaMovimentoLoteProdutosOferta = itens },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Opens its own SqlConnection from the EF context's connection string instead of using the
        /// context's connection. The using blocks dispose the connection, command and reader, also
        /// when reading throws.
        /// </summary>
        public List<MovimentoLoteProdutosEmOfertaOutPutItem> _ListarMovimentoLoteProdutosEmOferta(string codigofilial, string listaProdutos, EnterpriseDBContext dbContext)
        {
            using (var conn = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                conn.Open();

                string sqlMovimentoLoteProdutos = _ObterSqlMovimentoLoteProdutosOferta(codigofilial, listaProdutos);
                using (var command = new SqlCommand(sqlMovimentoLoteProdutos, conn))
                {
                    // Parameters must mirror exactly the placeholders emitted by
                    // _ObterSqlMovimentoLoteProdutosOferta: @CodigoFilial only when a branch was
                    // given, and one @Produto parameter per code from the same split. For example,
                    // "A, 'B'" adds @Produto0 = "A" and @Produto1 = "B".
                    if (codigofilial.Length > 0)
                    {
                        command.Parameters.AddWithValue("@CodigoFilial", codigofilial);
                    }
                    if (listaProdutos.Length > 0)
                    {
                        var produtos = _SepararProdutos(listaProdutos);
                        for (var i = 0; i < produtos.Length; i++)
                        {
                            command.Parameters.AddWithValue("@Produto" + i, produtos[i]);
                        }
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        var ListaMovimentoLoteProdutosOferta = new List<MovimentoLoteProdutosEmOfertaOutPutItem>();
                        while (reader.Read())
                        {
                            // The direct casts unbox the column values, so each column must come
                            // back exactly as int, string or decimal; the NUMERIC sums map to
                            // decimal.
                            var item = new MovimentoLoteProdutosEmOfertaOutPutItem
                            {
                                OidPromocao = (int)reader["OIDPROMOCAO"],
                                CodigoProduto = (string)reader["CODIGOPRODUTO"],
                                LoteInterno = (string)reader["LOTEINTERNO"],
                                QuantidadeReservada = (decimal)reader["QUANTIDADERESERVADA"],
                                QuantidadeVendida = (decimal)reader["QUANTIDADEVENDIDA"],
                            };
                            ListaMovimentoLoteProdutosOferta.Add(item);
                        }
                        // Returns an empty list, not null, when the query finds no rows.
                        return ListaMovimentoLoteProdutosOferta;
                    }
                }
            }
        }

        /// <summary>
        /// Splits a comma-separated code list, allowing spaces and single quotes around each code.
        /// For "'A', 'B' ,,", the split gives "'A'" and " 'B' ", and the trims reduce them to "A"
        /// and "B". An entry such as " ' ' " becomes empty after trimming and is dropped.
        /// </summary>
        private static string[] _SepararProdutos(string listaProdutos)
        {
            return listaProdutos.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim().Trim('\'').Trim())
                .Where(p => p.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// Only fixed text and parameter names are interpolated into the SQL, and the values travel
        /// as command parameters. Each inner branch fills one quantity column and sets the other to
        /// a zero NUMERIC(13,3), and the outer GROUP BY adds the branches per promotion, product
        /// and lot.
        /// </summary>
        public string _ObterSqlMovimentoLoteProdutosOferta(string CodigoFilial, string listaProdutos)
        {

            var query = "";
            // The fragment starts with " AND" because it is appended directly after the promotion
            // end-date condition in every branch's WHERE.
            if (CodigoFilial.Length > 0)
            {
                query += " AND IT.FILIAL = @CodigoFilial";
            }
            if (listaProdutos.Length > 0)
            {
                var produtos = _SepararProdutos(listaProdutos);
                // For branch "01" and products "A,B", query becomes " AND IT.FILIAL =
                // @CodigoFilial AND IT.CODPRO IN (@Produto0, @Produto1)".
                query += $" AND IT.CODPRO IN ({string.Join(", ", produtos.Select((_, i) => "@Produto" + i))})";
            }
            // There are five UNION ALL branches, each limited to promotions whose TERMINO date is
            // today or later. The first takes reserved quantities of order items with SITFAT = 0
            // and RESERVA = 'S'. The next two take outgoing invoice lots, either with ATUALIZ = 1
            // or with ATUALIZ = 0, ATUAITEM = 1 and a non-blank SITUACAONFE. The last two take
            // incoming invoice items linked to outgoing items by NUMORDDEV and itemdev, once with
            // the incoming invoice at ATUALIZ = 1 and once at ATUALIZ = 0 with ATUAITEM = 1 and a
            // non-blank SITUACAONFE. All outgoing branches exclude cancelled invoices and Tpo
            // starting with '9'.
            var Sql = $@"
            SELECT A.OIDPROMOCAO, A.CODIGOPRODUTO, A.LOTEINTERNO, SUM(A.QUANTIDADERESERVADA) QUANTIDADERESERVADA, SUM(A.QUANTIDADEVENDIDA) QUANTIDADEVENDIDA
              FROM (SELECT PP.RPROMOCAO OIDPROMOCAO, IT.CODPRO CODIGOPRODUTO, LP.LOTEINTERNO, SUM(RL.QUANT) QUANTIDADERESERVADA, CAST(0 AS NUMERIC(13,3)) QUANTIDADEVENDIDA
                      FROM PROMOCAO P
                      JOIN PRODUTOPROMOCAO PP ON P.OID = PP.RPROMOCAO
                      JOIN ITEMCLICAD IT ON PP.CODIGOEXTERNO1 = IT.codpro 
                      JOIN ITEMCLICOMPLEMENTO ITC ON IT.NUMPED = ITC.NUMPED AND  IT.ITEM = ITC.RITEM AND PP.RPROMOCAO = ITC.ITEMOFERTA 
                      JOIN LOTEPROMOCAO LP ON PP.RPROMOCAO = LP.RPROMOCAO AND PP.CODIGOEXTERNO1 = LP.CODPRO
                      JOIN RESERVALOTE RL ON IT.NUMPED = RL.NUMPED AND IT.ITEM = RL.RITEM AND IT.CODPRO = RL.CODPRO AND LP.LOTEINTERNO = RL.LOTEINTERNO
                      WHERE CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE) {query}
                        AND IT.SITFAT = 0
                        AND IT.RESERVA = 'S'
                      GROUP BY PP.RPROMOCAO, IT.CODPRO, LP.LOTEINTERNO
                      UNION ALL
                    SELECT PP.RPROMOCAO OIDPROMOCAO, IT.CODPRO CODIGOPRODUTO, LP.LOTEINTERNO, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADA, SUM(SL.QUANT * (-1)) QUANTIDADEVENDIDA
                      FROM PROMOCAO P
                      JOIN PRODUTOPROMOCAO PP ON P.OID = PP.RPROMOCAO
                      JOIN ITNFSAICAD IT ON PP.CODIGOEXTERNO1 = IT.codpro 
                      JOIN ITNFSAICOMPLEMENTO ITC ON IT.NUMORD = ITC.NUMORD AND IT.ITEM = ITC.ITEM AND PP.RPROMOCAO = ITC.ITEMOFERTA 
                      JOIN NFSAIDACAD NF ON IT.NUMORD = NF.NUMORD
                      JOIN LOTEPROMOCAO LP ON PP.RPROMOCAO = LP.RPROMOCAO AND PP.CODIGOEXTERNO1 = LP.CODPRO 
                      JOIN SAIDALOTE SL ON IT.NUMORD = SL.NUMORD AND IT.CODPRO = SL.CODPRO AND IT.ITEM = SL.RITEM AND LP.LOTEINTERNO = SL.LoteInterno
                      WHERE NF.ATUALIZ = 1 AND NF.dtcancel IS NULL AND NF.Tpo NOT LIKE '9%'
                        AND CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE) {query}
                      GROUP BY PP.RPROMOCAO, IT.CODPRO, LP.LOTEINTERNO
                      UNION ALL
                    SELECT PP.RPROMOCAO OIDPROMOCAO, IT.CODPRO CODIGOPRODUTO, LP.LOTEINTERNO, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADA, SUM(SL.QUANT * (-1)) QUANTIDADEVENDIDA
                      FROM PROMOCAO P
                      JOIN PRODUTOPROMOCAO PP ON P.OID = PP.RPROMOCAO
                      JOIN ITNFSAICAD IT ON PP.CODIGOEXTERNO1 = IT.codpro 
                      JOIN ITNFSAICOMPLEMENTO ITC ON IT.NUMORD = ITC.NUMORD AND IT.ITEM = ITC.ITEM AND PP.RPROMOCAO = ITC.ITEMOFERTA 
                      JOIN NFSAIDACAD NF ON IT.NUMORD = NF.NUMORD
                      JOIN COMPLEMENTONFSAIDA CPL ON CPL.NUMORD = NF.NUMORD
                      JOIN LOTEPROMOCAO LP ON PP.RPROMOCAO = LP.RPROMOCAO AND PP.CODIGOEXTERNO1 = LP.CODPRO 
                      JOIN SAIDALOTE SL ON IT.NUMORD = SL.NUMORD AND IT.CODPRO = SL.CODPRO AND IT.ITEM = SL.RITEM AND LP.LOTEINTERNO = SL.LoteInterno
                      WHERE NF.ATUALIZ = 0 AND IT.ATUAITEM = 1 AND NF.dtcancel IS NULL AND NF.Tpo NOT LIKE '9%'
                        AND CPL.SITUACAONFE <> ' '
                        AND CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE) {query}
                      GROUP BY PP.RPROMOCAO, IT.CODPRO, LP.LOTEINTERNO
                      UNION ALL
                    SELECT PP.RPROMOCAO OIDPROMOCAO, IT.CODPRO CODIGOPRODUTO, LP.LOTEINTERNO, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADA, SUM(ITE.QUANT *(-1)) QUANTIDADEVENDIDA
                      FROM PROMOCAO P
                      JOIN PRODUTOPROMOCAO PP ON P.OID = PP.RPROMOCAO
                      JOIN ITNFSAICAD IT ON PP.CODIGOEXTERNO1 = IT.codpro 
                      JOIN ITNFSAICOMPLEMENTO ITC ON IT.NUMORD = ITC.NUMORD AND IT.ITEM = ITC.ITEM AND PP.RPROMOCAO = ITC.ITEMOFERTA 
                      JOIN NFSAIDACAD NF ON IT.NUMORD = NF.NUMORD
                      JOIN ITNFENTCAD ITE ON ITE.NUMORDDEV = IT.NUMORD AND ITE.itemdev = IT.ITEM
                      JOIN NFENTRACAD NFE ON NFE.NUMORD = ITE.NUMORD AND NFE.ATUALIZ = 1 AND NFE.DTCANCEL IS NULL
                      JOIN LOTEPROMOCAO LP ON PP.RPROMOCAO = LP.RPROMOCAO AND PP.CODIGOEXTERNO1 = LP.CODPRO 
                      JOIN SAIDALOTE SL ON IT.NUMORD = SL.NUMORD AND IT.CODPRO = SL.CODPRO AND IT.ITEM = SL.RITEM AND LP.LOTEINTERNO = SL.LoteInterno
                      WHERE NF.ATUALIZ = 1 AND NF.dtcancel IS NULL AND NF.Tpo NOT LIKE '9%'
                        AND CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE) {query}
                      GROUP BY PP.RPROMOCAO, IT.CODPRO, LP.LOTEINTERNO
                      UNION ALL
                    SELECT PP.RPROMOCAO OIDPROMOCAO, IT.CODPRO CODIGOPRODUTO, LP.LOTEINTERNO, CAST(0 AS NUMERIC(13,3)) QUANTIDADERESERVADA, SUM(ITE.QUANT * (-1)) QUANTIDADEVENDIDA
                      FROM PROMOCAO P
                      JOIN PRODUTOPROMOCAO PP ON P.OID = PP.RPROMOCAO
                      JOIN ITNFSAICAD IT ON PP.CODIGOEXTERNO1 = IT.codpro 
                      JOIN ITNFSAICOMPLEMENTO ITC ON IT.NUMORD = ITC.NUMORD AND IT.ITEM = ITC.ITEM AND PP.RPROMOCAO = ITC.ITEMOFERTA 
                      JOIN NFSAIDACAD NF ON IT.NUMORD = NF.NUMORD
                      JOIN ITNFENTCAD ITE ON ITE.NUMORDDEV = IT.NUMORD AND ITE.itemdev = IT.ITEM AND ITE.ATUAITEM = 1
                      JOIN NFENTRACAD NFE ON NFE.NUMORD = ITE.NUMORD AND NFE.ATUALIZ = 0 AND NFE.DTCANCEL IS NULL
                      JOIN COMPLEMENTONFENTRA CPL ON CPL.NUMORD = NFE.NUMORD AND CPL.SITUACAONFE <> ' '
                      JOIN LOTEPROMOCAO LP ON PP.RPROMOCAO = LP.RPROMOCAO AND PP.CODIGOEXTERNO1 = LP.CODPRO 
                      JOIN SAIDALOTE SL ON IT.NUMORD = SL.NUMORD AND IT.CODPRO = SL.CODPRO AND IT.ITEM = SL.RITEM AND LP.LOTEINTERNO = SL.LoteInterno
                      WHERE NF.ATUALIZ = 1 AND NF.dtcancel IS NULL AND NF.Tpo NOT LIKE '9%'
                        AND CAST(P.TERMINO AS DATE) >= CAST(GETDATE() AS DATE) {query}
                      GROUP BY PP.RPROMOCAO, IT.CODPRO, LP.LOTEINTERNO) A
              GROUP BY A.OIDPROMOCAO, A.CODIGOPRODUTO, A.LOTEINTERNO
              ORDER BY A.OIDPROMOCAO, A.CODIGOPRODUTO, A.LOTEINTERNO";

            return Sql;
        }
    }
}
