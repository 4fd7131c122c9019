/*
 * Builds a per-product stock report for one branch by undoing the entries and exits recorded
 * between the two dates, returning code, CEST, NCM, description, unit, sign and absolute quantity.
 * Executar wraps ObterNoBanco so any exception becomes the result of
 * ObterResultadoOperacaoParaExcecao.Obter. ObterNoBanco picks the description column from a
 * GerarArquivosPAFNFCe parameter and turns the optional product list into a WHERE condition. It
 * then runs a single query through DB.ExecutarSQL.Dict, with logging and timing around it, and
 * maps the rows by alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Logging;
using Enterprise.Utils;

namespace Enterprise.UseCases.OperadorCaixa
{
    public class PAFNFCeListarItensEstoque
    {
        public ResultadoOperacao<PAFNFCeListarItensEstoqueOutput> Executar(
            int oidFilial,
            string codigoFilial,
            DateTime dataInicial,
            DateTime dataFinal,
            string listaDeProdutos,
            DB.EnterpriseDBContext dbContext)
        {
            try
            {
                return ObterNoBanco(oidFilial, codigoFilial, dataInicial, dataFinal, listaDeProdutos, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<PAFNFCeListarItensEstoqueOutput>.Obter(ex);
            }
        }

        public ResultadoOperacao<PAFNFCeListarItensEstoqueOutput> ObterNoBanco(
            int oidFilial,
            string codigoFilial,
            DateTime dataInicial,
            DateTime dataFinal,
            string listaDeProdutos,
            DB.EnterpriseDBContext dbContext)
        {
            string columDescricao = "";
            string codPro;
            string prCod;
            // Single quotes are doubled to keep the code inside its SQL literals; a null code
            // interpolates as an empty literal.
            string filial = codigoFilial?.Replace("'", "''");

            // Inclusive whole-day bounds used for the DTCHEG and DTEMIS ranges of both subqueries.
            string dtIni = dataInicial.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            string dtFim = dataFinal.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);

            GerarArquivosPAFNFCe processo = new GerarArquivosPAFNFCe();
            // When the parameter is true, a long description that is not blank is cut to its first
            // 50 characters, and a blank one falls back to P.DESCR. Otherwise P.DESCR is always
            // used.
            if (processo.ObterValorParametroUtilizaDescricaoLongaProdutos(oidFilial, dbContext) == true)
            {
                columDescricao = "CASE WHEN C.DESCRICAOLONGA<>' ' THEN LEFT(C.DescricaoLonga,50) ELSE P.DESCR END";
            }
            else
            {
                columDescricao = "P.DESCR";
            }

            // A null or empty list means no product filter, and 1=1 keeps the WHERE clause valid.
            if (listaDeProdutos == null || listaDeProdutos == "")
            {
                codPro = "1=1";
            }
            else
            {
                // Each comma-separated code is trimmed, stripped of surrounding single quotes, has
                // inner quotes doubled and is requoted, so A1, 'B2' becomes 'A1','B2'. An empty
                // entry, such as one from a trailing comma, becomes '' and only matches a blank
                // code.
                prCod = string.Join(",", listaDeProdutos.Split(',')
                    .Select(p => "'" + p.Trim().Trim('\'').Replace("'", "''") + "'"));

                codPro = "P.CODPRO IN (" + prCod + ")";
            }

            Log log = new Log("Teste");
            log.Info("Executando SQL");
            log.PerformanceStart("Execucao de SQL ItensEstoque");

            // Only products with an ITEMFILEST row for the branch are returned, narrowed further
            // by codPro. QTDEESTOQUE is I.QUANT minus period entries plus period exits: 10 on
            // hand, 4 received and 1 shipped give 7, and MENSURAESTOQ tests the same expression to
            // give '-' or '+'. Both subqueries convert item quantities by multiplying by FACONV3
            // for UNID3, FACONV for UNID2 and 1 otherwise, so 2 of a UNID2 with FACONV 12 count as
            // 24. They also skip cancelled notes and product codes starting with T.
            List<Dictionary<string, string>> sqlRows = DB.ExecutarSQL.Dict(
                $@"SELECT CASE WHEN P.CODINTERNO<>'' THEN P.CODINTERNO ELSE P.CODPRO END CODIGOPRODUTO, 
                                                       {columDescricao} DESCRICAOPRODUTO, P.UNID1 UNIDADEPRODUTO, 
                                                       CASE WHEN (I.QUANT - ISNULL(ENTRADAS.QUANT,0) + ISNULL(SAIDAS.QUANT,0)) < 0 THEN '-' ELSE '+' END MENSURAESTOQ , 
                                                       I.QUANT - ISNULL(ENTRADAS.QUANT,0) + ISNULL(SAIDAS.QUANT,0) QTDEESTOQUE, 
                                                       I.DTULTCOMP, P.DTCADAST, P.DTCADAST DTULTMOVIM, I.DTULTVEN, 
                                                       LEFT(C.CODIGOCEST,7) CODIGOCEST, SUBSTRING(P.CODIGONCM,1,4)+SUBSTRING(P.CODIGONCM,6,2)+SUBSTRING(P.CODIGONCM,9,2) CODIGONCM
                                                FROM PRODUTOCAD P
                                                JOIN ITEMFILEST I ON I.FILIAL = '{filial}' AND P.CODPRO = I.CODPRO
                                                LEFT JOIN COMPLEMENTOPRODUTO C ON C.CODPRO = P.CODPRO
                                                LEFT JOIN ( SELECT ITNF.CODPRO, SUM(ITNF.QUANT * CASE 
                                                                                                 WHEN ITNF.UNIDADE=PRD.UNID3 THEN PRD.FACONV3 
                                                                                                 WHEN ITNF.UNIDADE=PRD.UNID2 THEN PRD.FACONV 
                                                                                                 ELSE 1 
                                                                                                 END) AS QUANT 
                                                            FROM  ITNFENTCAD ITNF, NFENTRACAD NF, PRODUTOCAD PRD 
                                                            WHERE ITNF.FILIAL = '{filial}'
                                                              AND ITNF.DTCHEG >= '{dtIni}' 
                                                              AND ITNF.DTCHEG <= '{dtFim}' 
                                                              AND NF.EST > '0' 
                                                              AND NF.ATUALIZ = 1 
                                                              AND ITNF.ATUAITEM = 1 
                                                              AND ITNF.NUMORD=NF.NUMORD AND NF.DTCANCEL IS NULL 
                                                              AND ASCII(FILTRANSF) < 65 
                                                              AND ITNF.CODPRO = PRD.CODPRO 
                                                              AND NOT ITNF.CODPRO LIKE 'T%' 
                                                            GROUP BY ITNF.CODPRO ) ENTRADAS ON ENTRADAS.CODPRO = P.CODPRO
                                                LEFT JOIN ( SELECT ITNF.CODPRO, SUM(ITNF.QUANT * CASE 
                                                                                                 WHEN ITNF.UNIDADE=PRD.UNID3 THEN PRD.FACONV3 
                                                                                                 WHEN ITNF.UNIDADE=PRD.UNID2 THEN PRD.FACONV 
                                                                                                 ELSE 1 
                                                                                                 END) AS QUANT 
                                                            FROM  ITNFSAICAD ITNF, NFSAIDACAD NF, PRODUTOCAD PRD 
                                                            WHERE ITNF.FILIAL = '{filial}' 
                                                              AND ITNF.DTEMIS >= '{dtIni}' 
                                                              AND ITNF.DTEMIS <= '{dtFim}' 
                                                              AND NF.EST > '0' 
                                                              AND NF.ATUALIZ = 1 
                                                              AND ITNF.ATUAITEM = 1 
                                                              AND ITNF.NUMORD=NF.NUMORD AND NF.DTCANCEL IS NULL 
                                                              AND ASCII(FILTRANSF) < 65 
                                                              AND ITNF.CODPRO = PRD.CODPRO 
                                                              AND NOT ITNF.CODPRO LIKE 'T%' 
                                                            GROUP BY ITNF.CODPRO ) SAIDAS ON SAIDAS.CODPRO = P.CODPRO
                                                WHERE {codPro}
                                                ORDER BY P.DESCR ", dbContext);
            log.PerformanceEnd("Execucao de SQL ItensEstoque");
            log.Info("Executando SQL");
            log.Info("Atualizando record");

            // Null columns map to empty strings, while a null or non-numeric QTDEESTOQUE throws
            // into Executar's catch. With 2 on hand, 5 received and none shipped, the row arrives
            // as -3, giving MensuraEstoque '-' and QuantidadeEstoque 3. CODIGOPRODUTO is
            // CODINTERNO when that is not empty and CODPRO otherwise. CODIGONCM drops characters 5
            // and 8 of P.CODIGONCM, so 1234.56.78 becomes 12345678, and CODIGOCEST keeps at most
            // seven characters.
            List<ItensEstoqueOutput> ListaItensEstoque = sqlRows.Select(r => new ItensEstoqueOutput
            {
                CodigoProduto = r["CODIGOPRODUTO"]?.ToString() ?? "",
                CodigoCEST = r["CODIGOCEST"]?.ToString() ?? "",
                CodigoNCM = r["CODIGONCM"]?.ToString() ?? "",
                DescricaoProduto = r["DESCRICAOPRODUTO"]?.ToString() ?? "",
                UnidadeProduto = r["UNIDADEPRODUTO"]?.ToString() ?? "",
                MensuraEstoque = r["MENSURAESTOQ"]?.ToString() ?? "",
                QuantidadeEstoque = Math.Abs(decimal.Parse(r["QTDEESTOQUE"])) 
                //PODE SER NEGATIVO, DEVE MANDAR O POSITIVO, E MENSURA INFORMA POSITIVO OU NEGATIVO
            }).ToList();


            log.Info("Atualizando record");

            // An empty query result still returns SUCESSO with an empty ItensEstoque list.
            return new ResultadoOperacao<PAFNFCeListarItensEstoqueOutput>()
            {
                Resultado = new PAFNFCeListarItensEstoqueOutput()
                {
                    ItensEstoque = ListaItensEstoque
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
