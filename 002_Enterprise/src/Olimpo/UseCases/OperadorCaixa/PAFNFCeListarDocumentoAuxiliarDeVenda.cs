/*
 * Lists the items of DAVs recorded for one branch within a date range, one row per DAV item.
 * Executar wraps ObterNoBanco so that any failure, including a parse error on a returned column,
 * becomes a ResultadoOperacao built from the exception rather than propagating. ObterNoBanco first
 * asks GerarArquivosPAFNFCe which description source the branch uses. It then splices that
 * expression and the filters into a single SQL text run through ExecutarSQL.Dict, and maps each
 * string-dictionary row to a DocAuxiliarOutput.
 */
using Enterprise.DB;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using static System.Net.WebRequestMethods;
using static Enterprise.UseCases.OperadorCaixa.PAFNFCeListarDocumentoAuxiliarDeVenda;

namespace Enterprise.UseCases.OperadorCaixa
{
    public class PAFNFCeListarDocumentoAuxiliarDeVenda
    {
        public ResultadoOperacao<PAFNFCeListarDocumentoAuxiliarDeVendaOutput>
            Executar(int oidFilial, string CodigoFilial, DateTime DataInicial, DateTime DataFinal, EnterpriseDBContext dbContext)
        {
            // Exceptions from ObterNoBanco are turned into the returned result here, so callers
            // inspect its status instead of catching.
            try
            {
                return ObterNoBanco(oidFilial, CodigoFilial, DataInicial, DataFinal, dbContext);
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<PAFNFCeListarDocumentoAuxiliarDeVendaOutput>.Obter(e);
            }
        }

        public ResultadoOperacao<PAFNFCeListarDocumentoAuxiliarDeVendaOutput>
            ObterNoBanco(int oidFilial, string CodigoFilial, DateTime DataInicial, DateTime DataFinal, EnterpriseDBContext dbContext)
        {
            string DescricaoProduto = String.Empty;
            GerarArquivosPAFNFCe gerarArquivosPAFNFCe = new GerarArquivosPAFNFCe();
            // The invariant culture gives eight plain digits whatever the thread culture, a form
            // SQL Server reads as a date regardless of its language or date-format settings.
            string DataInicialAAAAMMDD = DataInicial.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            string DataFinalAAAAMMDD = DataFinal.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            // Doubling single quotes keeps the branch code inside its SQL string literal; a null
            // code interpolates as an empty literal.
            string CodigoFilialSQL = CodigoFilial?.Replace("'", "''");

            // With the long description on, a missing ComplementoProduto row leaves
            // PDC.DESCRICAOLONGA NULL, the comparison is not true, and the CASE falls back to
            // PD.DESCR; blank long descriptions also fall back, because SQL Server ignores
            // trailing spaces when comparing.
            if (gerarArquivosPAFNFCe.ObterValorParametroUtilizaDescricaoLongaProdutos(oidFilial, dbContext))
            {
                DescricaoProduto = "CASE WHEN PDC.DESCRICAOLONGA<>' ' THEN LEFT(PDC.DescricaoLonga,100) ELSE PD.DESCR END";
            }
            else
            {
                DescricaoProduto = "PD.DESCR";
            }

            // Subtracting one day from DTPEDIDO extends the range to the end of DataFinal: an
            // order at 15:00 on the final day becomes 15:00 the day before, which is below
            // midnight of the final day, so it is kept. The NumDav tests drop orders without a DAV
            // number, with ' ' also excluding empty strings. DISTINCT collapses identical rows
            // that the joins may repeat.
            List<Dictionary<string, string>> DocAuxiliarDict = ExecutarSQL.Dict($@"SELECT DISTINCT ID.NumDav NUMERODAV, ID.DataInclusao DATADAV, ID.NUMEROITEM, 
                                                       ID.CodPro CODIGOPRODUTO, {DescricaoProduto} DESCRICAOPRODUTO, 
                                                       ID.QUANTIDADE, ID.UNIDADE, I.Preco VALORUNIT, 
                                                       ID.SITUACAOTRIB, ID.Aliquota ALIQICMS,ID.Cancelado INDCANCELADO
                                                FROM PediCliCad P 
                                                INNER JOIN PediCliComplemento PC ON P.NumPed = PC.NumPed 
                                                INNER JOIN ItemCliCad I ON P.NumPed = I.NumPed 
                                                INNER JOIN ItemDAV ID ON ID.rItemCli = I.ITEM 
                                                INNER JOIN ProdutoCad PD ON I.CodPro = PD.CodPro 
                                                LEFT JOIN ComplementoProduto PDC ON PDC.CodPro = PD.CodPro 
                                                WHERE PC.NumDav <> '0' 
                                                  AND PC.NumDav IS NOT NULL AND PC.NumDav <> ' ' 
                                                  AND P.DTPEDIDO >= '{DataInicialAAAAMMDD}' 
                                                  AND (P.DTPEDIDO - 1) < '{DataFinalAAAAMMDD}'
                                                  AND P.Filial = '{CodigoFilialSQL}'
                                                ORDER BY ID.NumDav ",
                                                       dbContext);

            // Every column arrives as a string. DateTime.Parse and decimal.Parse throw on null or
            // unparseable text, failing the whole call through Executar's catch, while text
            // columns fall back to "".
            List<DocAuxiliarOutput> DocAuxiliarList = DocAuxiliarDict.Select(r => new DocAuxiliarOutput
            {
                NumeroDAV = r["NUMERODAV"]?.ToString() ?? "",
                DataDAV = DateTime.Parse(r["DATADAV"]?.ToString()),
                NumeroItem = r["NUMEROITEM"]?.ToString() ?? "",
                CodigoProduto = r["CODIGOPRODUTO"]?.ToString() ?? "",
                DescricaoProduto = r["DESCRICAOPRODUTO"]?.ToString() ?? "",
                Quantidade = decimal.Parse(r["QUANTIDADE"]),
                UnidadeProduto = r["UNIDADE"]?.ToString() ?? "",
                ValorUnitario = decimal.Parse(r["VALORUNIT"]),
                SituacaoTributaria = r["SITUACAOTRIB"]?.ToString() ?? "",
                AliquotaICMS = decimal.Parse(r["ALIQICMS"]),
                IndicadorCancelamento = r["INDCANCELADO"]?.ToString() ?? ""

            }).ToList();



            // A query with no rows still returns SUCESSO, with an empty list.
            return new ResultadoOperacao<PAFNFCeListarDocumentoAuxiliarDeVendaOutput>
            {
                Resultado = new PAFNFCeListarDocumentoAuxiliarDeVendaOutput
                {
                    DocAuxiliar = DocAuxiliarList
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        
    }
}
