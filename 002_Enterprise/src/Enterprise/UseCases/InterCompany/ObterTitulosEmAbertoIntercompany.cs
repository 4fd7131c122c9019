/*
 * Returns one page of open intercompany title pairs. Each pair is a payable in the database named
 * by NomeBDContaPag and the matching receivable in the database named by NomeBDContaRec. Executar
 * stores the filters, runs the base step and then calls _BuscarListaTitulosEmAberto. That method
 * builds a SQL query from the filters, and on one connection it loads the ids of documents already
 * in processing into session temp tables that the query excludes. It then reads back the rows
 * together with a total count. Any exception becomes an error result in Executar.
 */
using Enterprise.Models;
using Enterprise.UseCases.InterCompany.Contratos;
using Enterprise.Utils;
using GalraRo.Core;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

namespace Enterprise.UseCases.InterCompany
{
    public partial class ObterTitulosEmAbertoIntercompany : BaseCasoUsoIntercompany<IList<TituloEmAbertoIntercompanyOutput>>
    {
        /// <summary>
        /// Filters for the current call, shared between Executar and _BuscarListaTitulosEmAberto;
        /// Executar must assign them before the query is built, so calling the query method
        /// directly without setting this field would dereference null.
        /// </summary>
        protected ObterTitulosEmAbertoIntercompanyInput _filtros;

        /// <summary>
        /// Returns an error result if the base step fails, otherwise a paged result from
        /// _BuscarListaTitulosEmAberto; exceptions are caught here and never propagate to the
        /// caller.
        /// </summary>
        public ResultadoOperacao<DB.Utils.PagedResult<TituloEmAbertoIntercompanyOutput>> Executar(ObterTitulosEmAbertoIntercompanyInput filtros, Web.UsuarioLogado usuario, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                _filtros = filtros;

                // Starts as ERRO so the early return after a failed base step needs only to copy
                // the error; Status is switched to SUCESSO only after the query has completed.
                ResultadoOperacao<DB.Utils.PagedResult<TituloEmAbertoIntercompanyOutput>> ret = new ResultadoOperacao<DB.Utils.PagedResult<TituloEmAbertoIntercompanyOutput>>() { Erro = null, Resultado = null, Status = StatusOperacao.ERRO };

                // The base step runs before the query, and its failure stops execution before any
                // database work for the listing is done.
                var resultadoBase = this._ExecutarBase(usuario, dbContext);
                if (resultadoBase.Status == StatusOperacao.ERRO)
                {
                    ret.Erro = resultadoBase.Erro;
                    return ret;
                }

                var lista = _BuscarListaTitulosEmAberto();

                ret.Status = StatusOperacao.SUCESSO;
                ret.Resultado = lista;

                return ret;
            }
            catch (Exception ex)
            {
                // Covers both query failures and invalid casts while reading rows, turning the
                // exception and its message into an error result of the same generic type.
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<DB.Utils.PagedResult<TituloEmAbertoIntercompanyOutput>>.Obter(ex, ex.Message);
            }
        }

        /// <summary>
        /// Builds, runs and materialises the paged query; it relies on _filtros,
        /// _configuracaoInterCompany and _dbContextAtacado being available on the instance.
        /// </summary>
        protected Enterprise.DB.Utils.PagedResult<TituloEmAbertoIntercompanyOutput> _BuscarListaTitulosEmAberto()
        {
            // Either list may be null or empty, in which case no temp table is created and no
            // exclusion clause is added for that side.
            var(idsDocumentosAReceberEmProcessamento, idsDocumentosAPagarEmProcessamento) = _ObterListaDocumentosEmProcessamento();

            var nomeBancoDeDeContaPagAtacado = this._configuracaoInterCompany.NomeBDContaPag;
            var nomeBancoDeDeContaRecAtacado = this._configuracaoInterCompany.NomeBDContaRec;

            // A page size of zero or less falls back to 10, and a page number of zero or less
            // falls back to 1, so the row window below is never empty or negative.
            int tamanhoPagina = _filtros.TamanhoPagina.ToInt32() <= 0 ? 10 : _filtros.TamanhoPagina.ToInt32();
            int numeroPagina = _filtros.NumeroPagina.ToInt32() <= 0 ? 1 : _filtros.NumeroPagina.ToInt32();
            // The window is inclusive and 1-based to match ROW_NUMBER; for page size 10 and page 3
            // it is 10*3-10+1 = 21 through 30.
            int numBufferIni = tamanhoPagina * numeroPagina - tamanhoPagina + 1;
            int numBufferFim = tamanhoPagina * numeroPagina;

            string sWhereExistsNaLista = "";
            string sWhereExistsNaListaContaReceber = "";

            // This clause must be added under exactly the same condition that makes InserirEmLotes
            // create the temp table, otherwise the query would reference a table that does not
            // exist in the session.
            if (idsDocumentosAPagarEmProcessamento != null && idsDocumentosAPagarEmProcessamento.Count > 0)
            {
                sWhereExistsNaLista = $" AND not exists (select 1 from #TempTableIgnorarPagar where #TempTableIgnorarPagar.id = CP_V.RDOCDEORIGEM) ";
            }

            if (idsDocumentosAReceberEmProcessamento != null && idsDocumentosAReceberEmProcessamento.Count > 0)
            {
                sWhereExistsNaListaContaReceber = $" AND not exists (select 1 from #TempTableIgnorarReceber where #TempTableIgnorarReceber.id = CR_A.RDOCDEORIGEM) ";
            }

            string sWhereItens = "";

            // The emitter filter is applied only when at least one id is greater than 7; when it
            // applies, the IN list contains every id passed, including those of 7 or less.
            if (_filtros.EmitenteContaReceber != null)
            {
                if (_filtros.EmitenteContaReceber.Any(d => d > 7))
                {
                    sWhereItens = sWhereItens + (@" AND CR_A.REMITENTE in (" + string.Join(@",", _filtros.EmitenteContaReceber) + @")");
                }
            }
            if (_filtros.EmissaoContaReceber != null)
            {
                // A date equal to the default DateTime is treated as no filter; any later date
                // adds a lower bound compared as a yyyy-MM-dd literal, so the time of day is
                // dropped.
                if (_filtros.EmissaoContaReceber > new DateTime())
                {
                    sWhereItens = sWhereItens + (@" AND CR_A.Emissao >= '" + ((DateTime)_filtros.EmissaoContaReceber).ToString("yyyy-MM-dd") + @"' ");
                }
            }
            if (_filtros.VencimentoContaReceber != null)
            {
                if (_filtros.VencimentoContaReceber > new DateTime())
                {
                    sWhereItens = sWhereItens + (@" AND CR_A.VENCIMENTO >= '" + ((DateTime)_filtros.VencimentoContaReceber).ToString("yyyy-MM-dd") + @"' ");
                }
            }

            if (_filtros.DestinatarioContaPagar != null)
            {
                if (_filtros.DestinatarioContaPagar.Any(d => d > 7))
                {
                    sWhereItens = sWhereItens + (@" AND CP_V.RDESTINATARIO in (" + string.Join(@",", _filtros.DestinatarioContaPagar) + @")");
                }
            }

            // Creates the session temp table named #nomeTabelaTemp and fills it with the ids; it
            // must run on the same open connection as the main query, because a # table is visible
            // only to the session that created it.
            void InserirEmLotes(SqlConnection conn, string nomeTabelaTemp, IList<int> ids)
            {
                // An empty or null list creates no table, which matches the clauses above that are
                // omitted in that case.
                if (ids == null || ids.Count == 0) return;

                // 1. Cria a tabela temporária
                using (var cmdCreate = new SqlCommand($"CREATE TABLE #{nomeTabelaTemp} (ID Numeric(20))", conn))
                {
                    cmdCreate.ExecuteNonQuery();
                }

                // 2. Divide em lotes de no máximo 1000 (hard limit do SQL Server)
                const int tamanhoLote = 1000;
                // For 2500 ids this runs three times, with batches of 1000, 1000 and 500, each
                // sent as a separate INSERT.
                for (int i = 0; i < ids.Count; i += tamanhoLote)
                {
                    var lote = new List<int>();
                    for (int j = i; j < i + tamanhoLote && j < ids.Count; j++)
                    {
                        lote.Add(ids[j]);
                    }

                    // 3. Cria a string de valores (ex: "(77211),(4345)")
                    var valuesList = string.Join(",", lote.Select(id => $"({id})"));

                    // Ids are ints formatted into the VALUES list, so every batch is a single
                    // statement with one row per id.
                    using (var cmdInsert = new SqlCommand($"INSERT INTO #{nomeTabelaTemp} (ID) VALUES {valuesList}", conn))
                    {
                        cmdInsert.ExecuteNonQuery();
                    }
                }
            }


            if (_filtros.EmissaoContaPagar != null)
            {
                if (_filtros.EmissaoContaPagar > new DateTime())
                {
                    sWhereItens = sWhereItens + (@" AND CP_V.Emissao >= '" + ((DateTime)_filtros.EmissaoContaPagar).ToString("yyyy-MM-dd") + @"' ");
                }
            }
            if (_filtros.VencimentoContaPagar != null)
            {
                if (_filtros.VencimentoContaPagar > new DateTime())
                {
                    sWhereItens = sWhereItens + (@" AND CP_V.VENCIMENTO >= '" + ((DateTime)_filtros.VencimentoContaPagar).ToString("yyyy-MM-dd") + @"' ");
                }
            }

            // Two branches joined by UNION ALL share identical filters and output columns. The
            // first links the entry note to the exit note through the entry complement's
            // automatic-exit order number. The second links them through the entry and exit
            // complements' access key and also requires an entry complement in the receivable
            // database pointing at that exit note. Duplicates across branches are kept. Only
            // payables and receivables whose currency value minus accumulated credit is positive
            // are returned.
            string sqlBuscarTitulosEmAberto = $@"
        SELECT -- pedidos de venda retirada no cd
            NE_V.numOrd NotaFiscalEntradaNumeroOrdem, rtrim(NE_V.NUMNOTA) NotaFiscalEntradaNumero, NE_V.FILIAL NotaFiscalEntradaFilial,CP_V.OID ContaPagarOid,
            rtrim(CP_V.CODIGO) ContaPagarNumero, CP_V.EMISSAO ContaPagarEmissao, CP_V.VENCIMENTO ContaPagarVencimento, rtrim(I1_V.NOME) ContaPagarSituacao,
            CP_V.VALORNAMOEDA1 - CP_V.CREDITOACUMULADO ContaPagarValor,
            NF_A.NumOrd NotaFiscalSaidaNumeroOrdem, rtrim(NF_A.NUMNOTA) NotaFiscalSaidaNumero, NF_A.FILIAL NotaFiscalSaidaFilial,
            CR_A.OID ContaReceberOid, rtrim(CR_A.CODIGO) ContaReceberNumero, CR_A.EMISSAO ContaReceberEmissao, CR_A.VENCIMENTO ContaReceberVencimento, rtrim(I2_A.NOME) ContaReceberSituacao,
            CR_A.VALORNAMOEDA1 - CR_A.CREDITOACUMULADO ContaReceberValor,
            CP_V.RDOCDEORIGEM DocumentoDeOrigemAPagarOid,
            CR_A.RDOCDEORIGEM DocumentoDeOrigemAReceberOid

        FROM
        -- varejo
            [{this._configuracaoInterCompany.NomeBDContaPag}]..CONTAAPAGAR_R CP_V (nolock)
            JOIN [{this._configuracaoInterCompany.NomeBDContaPag}]..NFENTRACAD NE_V (nolock) ON NE_V.OIDDOCDEORIGEM = CP_V.RDOCDEORIGEM
            JOIN [{this._configuracaoInterCompany.NomeBDContaPag}]..COMPLEMENTONFENTRA CE_V (nolock) ON CE_V.NUMORD = NE_V.NUMORD
            JOIN [{this._configuracaoInterCompany.NomeBDContaPag}]..ITEM I1_V (nolock) ON CP_V.RSITUACAO = I1_V.OID

            -- atacado
            JOIN [{this._configuracaoInterCompany.NomeBDContaRec}]..NFSAIDACAD NF_A (nolock) ON NF_A.NUMORD = CE_V.SAIDAAUTOMATICA -- saidas automaticas, pedido com retira no CTA
            JOIN [{this._configuracaoInterCompany.NomeBDContaRec}]..CONTAARECEBER_R CR_A (nolock) ON CR_A.RDOCDEORIGEM = NF_A.oiddocdeorigem
            JOIN [{this._configuracaoInterCompany.NomeBDContaRec}]..ITEM I2_A (nolock) ON CR_A.RSITUACAO = I2_A.OID
        WHERE NF_A.numord > 0 AnD NF_A.numord <> 7 AND NF_A.oiddocdeorigem > 9
            and NE_V.CODFOR > 7

            AND EXISTS( select 1 from [{this._configuracaoInterCompany.NomeBDContaPag}]..FILIALCAD x (nolock) where x.OID = CP_V.RDESTINATARIO )
            {sWhereExistsNaLista}
            {sWhereExistsNaListaContaReceber}
            {sWhereItens}

            and CP_V.OID > 7
            AND CP_V.RGRUPODEBORDERO <= 7

            AND CP_V.RTIPO != 23669
            AND CR_A.RTIPO NOT IN ( 23669 , 36909, 37787)

            AND CR_A.RSITUACAO = 2347 AND CR_A.VALORNAMOEDA1 - CR_A.CREDITOACUMULADO > 0
            AND CP_V.RSITUACAO = 2347 AND CP_V.VALORNAMOEDA1 - CP_V.CREDITOACUMULADO > 0

            AND CP_V.SITUACAOPREVISAO > 2
            and CR_A.SITUACAOPREVISAO > 2

            and CR_A.SITUACAOPROTESTO = 0

            and CR_A.RBORDEROARECEBER <= 7
            and CP_V.SITUACAOPROTESTO = 0

        UNION ALL

        SELECT  -- operações de cross docking
            NE_V.numOrd NotaFiscalEntradaNumeroOrdem, rtrim(NE_V.NUMNOTA) NotaFiscalEntradaNumero, NE_V.FILIAL NotaFiscalEntradaFilial,CP_V.OID ContaPagarOid,
            rtrim(CP_V.CODIGO) ContaPagarNumero, CP_V.EMISSAO ContaPagarEmissao, CP_V.VENCIMENTO ContaPagarVencimento, rtrim(I1_V.NOME) ContaPagarSituacao,
            CP_V.VALORNAMOEDA1 - CP_V.CREDITOACUMULADO ContaPagarValor,
            NF_A.NumOrd NotaFiscalSaidaNumeroOrdem, rtrim(NF_A.NUMNOTA) NotaFiscalSaidaNumero, NF_A.FILIAL NotaFiscalSaidaFilial,
            CR_A.OID ContaReceberOid, rtrim(CR_A.CODIGO) ContaReceberNumero, CR_A.EMISSAO ContaReceberEmissao, CR_A.VENCIMENTO ContaReceberVencimento, rtrim(I2_A.NOME) ContaReceberSituacao,
            CR_A.VALORNAMOEDA1 - CR_A.CREDITOACUMULADO ContaReceberValor,
            CP_V.RDOCDEORIGEM DocumentoDeOrigemAPagarOid,
            CR_A.RDOCDEORIGEM DocumentoDeOrigemAReceberOid

        FROM
            -- varejo
            [{this._configuracaoInterCompany.NomeBDContaPag}]..CONTAAPAGAR_R CP_V
            JOIN [{this._configuracaoInterCompany.NomeBDContaPag}]..NFENTRACAD NE_V ON NE_V.OIDDOCDEORIGEM = CP_V.RDOCDEORIGEM
            JOIN [{this._configuracaoInterCompany.NomeBDContaPag}]..COMPLEMENTONFENTRA CE_V ON CE_V.NUMORD = NE_V.NUMORD
            JOIN [{this._configuracaoInterCompany.NomeBDContaPag}]..ITEM I1_V ON CP_V.RSITUACAO = I1_V.OID
            --atacado
            JOIN [{this._configuracaoInterCompany.NomeBDContaRec}]..COMPLEMENTONFSAIDA CS_A ON CS_A.CHAVEDEACESSONFE = CE_V.CHAVEDEACESSONFE -- NF de compra do varejo é referente a NF de venda do atacado

            JOIN [{this._configuracaoInterCompany.NomeBDContaRec}]..NFSAIDACAD NF_A ON NF_A.NUMORD = CS_A.NUMORD
            JOIN [{this._configuracaoInterCompany.NomeBDContaRec}]..CONTAARECEBER_R CR_A ON CR_A.RDOCDEORIGEM = NF_A.oiddocdeorigem
            JOIN [{this._configuracaoInterCompany.NomeBDContaRec}]..COMPLEMENTONFENTRA CE1_A ON CE1_A.SaidaAutomatica = NF_A.NUMORD -- A NF de venda do atacado para varejo refere-se a uma operação automatica
            JOIN [{this._configuracaoInterCompany.NomeBDContaRec}]..ITEM I2_A ON CR_A.RSITUACAO = I2_A.OID

        WHERE NF_A.numord > 0 AnD NF_A.numord <> 7 AND NF_A.oiddocdeorigem > 9
            and NE_V.CODFOR > 7 -- -- COMPRAS DO FORNECEDOR CTA
            AND EXISTS( select 1 from [{this._configuracaoInterCompany.NomeBDContaPag}]..FILIALCAD x where x.OID = CP_V.RDESTINATARIO ) -- ficha 448029 - mudou para varejo
            {sWhereExistsNaLista}
            {sWhereExistsNaListaContaReceber}
            {sWhereItens}

            and CP_V.OID > 7
            AND CP_V.RGRUPODEBORDERO <= 7

            AND CP_V.RTIPO != 23669
            AND CR_A.RTIPO NOT IN ( 23669 , 36909, 37787)

            AND CR_A.RSITUACAO = 2347 AND CR_A.VALORNAMOEDA1 - CR_A.CREDITOACUMULADO > 0
            AND CP_V.RSITUACAO = 2347 AND CP_V.VALORNAMOEDA1 - CP_V.CREDITOACUMULADO > 0

            AND CP_V.SITUACAOPREVISAO > 2
            and CR_A.SITUACAOPREVISAO > 2

            and CR_A.SITUACAOPROTESTO = 0

            and CR_A.RBORDEROARECEBER <= 7
            and CP_V.SITUACAOPROTESTO = 0
        ";

            // Numbers every row of the union, sorted by payable emission, entry note number, entry
            // order number and payable oid, and returns only the rows inside the page window.
            // TotalRecords repeats the count of all numbered rows on each returned row.
            string sqlFinalComPaginacao = $@"WITH paginacao AS (SELECT ROW_NUMBER() OVER ( ORDER BY ContaPagarEmissao, NotaFiscalEntradaNumero, NotaFiscalEntradaNumeroOrdem, ContaPagarOid ) as 'rownumber',
                * FROM (

                {sqlBuscarTitulosEmAberto}

                        ) tmp
                )
                SELECT(SELECT COUNT(1) FROM Paginacao) TotalRecords,* FROM Paginacao
               WHERE RowNumber BETWEEN {numBufferIni} AND {numBufferFim}
                ORDER BY RowNumber;
                ";
            // Opens a separate SqlConnection from the wholesale context's connection string rather
            // than using the EF connection, so the temp tables and the query share this one
            // session, and all of them are dropped when it is disposed.
            using (var conn = new SqlConnection(_dbContextAtacado.Database.GetDbConnection().ConnectionString))
            {
                conn.Open();

                // Both temp tables must exist before the main command executes, because the
                // exclusion clauses were already embedded in the SQL text.
                InserirEmLotes(conn, "TempTableIgnorarPagar", idsDocumentosAPagarEmProcessamento);
                InserirEmLotes(conn, "TempTableIgnorarReceber", idsDocumentosAReceberEmProcessamento);


                using (var command = new SqlCommand(sqlFinalComPaginacao, conn))
                {
                    // Reading starts only after both batch loads have completed on this
                    // connection, and the reader is disposed before the connection when the method
                    // returns.
                    using var reader = command.ExecuteReader();

                    // PageCount stays 0 while rows are read and is computed only after the loop
                    // from RowsCount; with no rows both stay 0 and Entities becomes an empty list.
                    DB.Utils.PagedResult<TituloEmAbertoIntercompanyOutput> retornoData = new DB.Utils.PagedResult<TituloEmAbertoIntercompanyOutput>() { ActualPage = numeroPagina, PageCount = 0, PageSize = tamanhoPagina, RowsCount = 0, Entities = null };
                    List<TituloEmAbertoIntercompanyOutput> listaRetorno = new List<TituloEmAbertoIntercompanyOutput>();

                    while (reader.Read())
                    {
                        // PageCount is still 0 inside the loop, so RowsCount is reassigned on
                        // every row, always with the same TotalRecords value.
                        if (retornoData.PageCount == 0)
                        {
                            retornoData.RowsCount = (int)reader["TotalRecords"];
                        }

                        // Direct casts throw if a non-date column is NULL or has a different SQL
                        // type, such as a numeric oid that is not int; only the four date columns
                        // are mapped to null on DBNull.
                        var item = new TituloEmAbertoIntercompanyOutput
                        {
                            NotaFiscalSaidaFilial = (string)reader["NotaFiscalSaidaFilial"],
                            NotaFiscalSaidaNumero = (string)reader["NotaFiscalSaidaNumero"],
                            NotaFiscalSaidaNumeroOrdem = (int)reader["NotaFiscalSaidaNumeroOrdem"],
                            NotaFiscalEntradaFilial = (string)reader["NotaFiscalEntradaFilial"],
                            NotaFiscalEntradaNumero = (string)reader["NotaFiscalEntradaNumero"],
                            NotaFiscalEntradaNumeroOrdem = (int)reader["NotaFiscalEntradaNumeroOrdem"],
                            ContaPagarEmissao = reader["ContaPagarEmissao"] is DBNull ? (DateTime?)null : (DateTime)reader["ContaPagarEmissao"],
                            ContaPagarVencimento = reader["ContaPagarVencimento"] is DBNull ? (DateTime?)null : (DateTime)reader["ContaPagarVencimento"],
                            ContaPagarNumero = (string)reader["ContaPagarNumero"],
                            ContaPagarOid = (int)reader["ContaPagarOid"],
                            ContaPagarSituacao = (string)reader["ContaPagarSituacao"],
                            ContaPagarValor = (decimal)reader["ContaPagarValor"],
                            DocumentoDeOrigemAPagarOid = (int)reader["DocumentoDeOrigemAPagarOid"],
                            ContaReceberVencimento = reader["ContaReceberVencimento"] is DBNull ? (DateTime?)null : (DateTime)reader["ContaReceberVencimento"],
                            ContaReceberEmissao = reader["ContaReceberEmissao"] is DBNull ? (DateTime?)null : (DateTime)reader["ContaReceberEmissao"],
                            ContaReceberNumero = (string)reader["ContaReceberNumero"],
                            ContaReceberOid = (int)reader["ContaReceberOid"],
                            ContaReceberSituacao = (string)reader["ContaReceberSituacao"],
                            ContaReceberValor = (decimal)reader["ContaReceberValor"],
                            DocumentoDeOrigemAReceberOid = (int)reader["DocumentoDeOrigemAReceberOid"],
                        };

                        listaRetorno.Add(item);
                    }
                    retornoData.Entities = listaRetorno;
                    // Rounds up so a partial last page counts; for example 25 rows with page size
                    // 10 gives ceiling(2.5) = 3 pages.
                    retornoData.PageCount = (int)Math.Ceiling((double)retornoData.RowsCount / tamanhoPagina);

                    return retornoData;
                }
            }
        }
    }
}
