/*
 * Lists a branch's RE entries for a date range by merging sales and invoices in one SQL UNION, and
 * returns them as PAFNFCeListarIdentificacaoREOutput. Executar calls ObterNoBanco and turns any
 * exception it throws, including a failed row parse, into the result of
 * ObterResultadoOperacaoParaExcecao.Obter. ObterNoBanco formats the dates, escapes the branch
 * code, asks GerarArquivosPAFNFCe for an extra filter, runs the query through DB.ExecutarSQL.Dict
 * and maps each row by its column alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Utils;

namespace Enterprise.UseCases.OperadorCaixa
{
    public class PAFNFCeListarIdentificacaoRE
    {
        public ResultadoOperacao<PAFNFCeListarIdentificacaoREOutput> Executar(
            int oidFilial,
            string codigoFilial,
            DateTime dataInicial,
            DateTime dataFinal,
            DB.EnterpriseDBContext dbContext
            )
        {
            try
            {
                return ObterNoBanco(oidFilial, codigoFilial, dataInicial, dataFinal, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<PAFNFCeListarIdentificacaoREOutput>.Obter(ex);
            }
        }

        public ResultadoOperacao<PAFNFCeListarIdentificacaoREOutput> ObterNoBanco(
            int oidFilial,
            string codigoFilial,
            DateTime dataInicial,
            DateTime dataFinal,
            DB.EnterpriseDBContext dbContext
            )
        {
            // Both dates become eight-digit year-month-day strings with the time of day dropped,
            // so the bounds compare as whole days inside the SQL string literals. The invariant
            // culture keeps the digits independent of the server locale.
            string dtIni = dataInicial.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            string dtFim = dataFinal.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            string filtroTransf;
            // Doubles each single quote so the code stays inside its quoted SQL literal, e.g. O'X
            // becomes O''X. A null code stays null and is interpolated as an empty string.
            string filial = codigoFilial?.Replace("'", "''");
                                           
            GerarArquivosPAFNFCe processo = new GerarArquivosPAFNFCe();
            // The returned fragment is appended verbatim after the last date condition of the
            // second SELECT, so it must be empty or begin with its own AND clause.
            filtroTransf = processo.ObterFiltroTransferenciaTroca(oidFilial, dbContext); // Se utilizada filtro transferência

            // The first SELECT takes sales in state LA from terminals whose code does not start
            // with an asterisk and that have TIPODIAPROVACAO_R set, so its STATUSDARE is always
            // EMITIDA. Its ORIGEMDARE is CAIXA only when an NFCEIDPEDIDO row matches the sale's
            // ORDEMVENDA. The second SELECT adds uncancelled model 55 or 65 invoices with EST 6
            // and ATUALIZ 1, with a blank PRE_VENDA. UNION drops rows identical in every column,
            // and both branches must keep the aliases the mapping reads.
            List<Dictionary<string, string>> sqlRows = DB.ExecutarSQL.Dict(
                $"SELECT VN.DATACADASTRO DATAEMISSAO, CASE WHEN LEN(VN.NUMEROPEDIDO)>0 THEN VN.NUMEROPEDIDO ELSE ' ' END IDENTIFICAPEDIDO,\r\n                                                       CASE WHEN IP.CUPOMFISCAL IS NOT NULL THEN 'CAIXA' ELSE 'API' END ORIGEMDARE, \r\n                                                       CASE WHEN VN.ESTADO = 'LA' THEN 'EMITIDA' ELSE '' END STATUSDARE, \r\n                                                       VN.CUPOMFISCAL NUMCRE, VN.CODIGO NUMDAV, VN.OIDORCAMENTO PRE_VENDA,\r\n                                                       VN.VALORTOTAL VALORTOTALRE\r\n                                                FROM VENDA_R VN \r\n                                                JOIN TERMINALCOMPUTADOR_R TR ON TR.OID=VN.TERMINALCOMPUTADOR_R AND TR.CODIGO NOT LIKE '*%' AND TR.TIPODIAPROVACAO_R IS NOT NULL   \r\n                                                LEFT JOIN NFCEIDPEDIDO IP ON IP.ORDEM=VN.ORDEMVENDA \r\n                                                WHERE VN.ESTADO='LA' \r\n                                                  AND VN.DATACADASTRO >= '{dtIni}'\r\n                                                  AND VN.DATACADASTRO <= '{dtFim}'\r\n                                                  AND VN.FILIAL_R = '{oidFilial}'               \r\n                                                UNION\r\n                                                SELECT NF.DTEMIS DATAEMISSAO, NF.RELEPEDIDO IDENTIFICAPEDIDO, 'API' ORIGEMDARE, 'EMITIDA' STATUSDARE, NF.NUMNOTA NUMCRE, LEFT(NF.NOTAFISCAL,10) NUMDAV, ' ' PRE_VENDA, NF.VALCONTABIL VALORTOTALRE\r\n                                                FROM NFSAIDACAD NF       \r\n                                                WHERE NF.DTCANCEL IS NULL \r\n                                                  AND NF.FILIAL = '{filial}'\r\n                                                  AND NF.ATUALIZ = 1 \r\n                                                  AND NF.MODELONF IN ('55','65') \r\n                                                  AND NF.EST = 6\r\n                                                  AND NF.DTEMIS >= '{dtIni}'\r\n                                                  AND NF.DTEMIS <= '{dtFim}'{filtroTransf}\r\n                                                ORDER BY DATAEMISSAO, NUMCRE", dbContext);

            // A missing alias throws from the dictionary indexer, and null values become empty
            // strings. A null or non-numeric VALORTOTALRE makes decimal.Parse throw, which
            // Executar reports as an error instead of a partial list.
            List<IdentificacaoREOutput> ListaIdentificacao = sqlRows.Select(r => new IdentificacaoREOutput
            {
                OrigemDaRE = r["ORIGEMDARE"]?.ToString() ?? "",
                StatusDaRE = r["STATUSDARE"]?.ToString() ?? "",
                NumeroCRE = r["NUMCRE"]?.ToString() ?? "",
                NumeroDAV = r["NUMDAV"]?.ToString() ?? "",
                PreVenda = r["PRE_VENDA"]?.ToString() ?? "",
                IdentificacaoPedido = r["IDENTIFICAPEDIDO"]?.ToString() ?? "",
                ValorTotalRE = decimal.Parse(r["VALORTOTALRE"])
            }).ToList();

            return new ResultadoOperacao<PAFNFCeListarIdentificacaoREOutput>()
            {
                Resultado = new PAFNFCeListarIdentificacaoREOutput()
                {
                    Identificacao = ListaIdentificacao,
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
