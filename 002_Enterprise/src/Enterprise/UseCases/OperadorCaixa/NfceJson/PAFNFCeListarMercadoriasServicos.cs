/*
 * Lists a branch's products with their tax data for PAF NFC-e as one SQL query whose text is built
 * in steps. Executar wraps ObterNoBanco and turns any exception into a result object. ObterNoBanco
 * asks GerarArquivosPAFNFCe whether the branch uses long descriptions, which picks the description
 * expression. It then builds the WHERE clause from the comma-separated code list, runs the query
 * and maps each row to a MercadoriasServicosOutput. Rows are sorted by the short description
 * P.DESCR even when the long one is shown.
 */
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.OperadorCaixa;

public class PAFNFCeListarMercadoriasServicos
{
    public ResultadoOperacao<PAFNFCeListarMercadoriasServicosOutput> Executar(int oidFilial, string listaDeProdutos,
        EnterpriseDBContext dbContext)
    {
        try
        {
            return ObterNoBanco(oidFilial, listaDeProdutos, dbContext);
        }
        catch (Exception ex)
        {
            // Query and parsing failures from ObterNoBanco end here, so callers get a result
            // object instead of an exception.
            return ObterResultadoOperacaoParaExcecao<PAFNFCeListarMercadoriasServicosOutput>.Obter(ex);
        }
    }

    public ResultadoOperacao<PAFNFCeListarMercadoriasServicosOutput> ObterNoBanco(int oidFilial, string listaDeProdutos,
        EnterpriseDBContext dbContext)
    {
        var modo = string.Empty;
        var decodificador = string.Empty;
        var condicao = string.Empty;

        var gerarArquivoPAF = new GerarArquivosPAFNFCe();
        var valoresParametros = gerarArquivoPAF.ObterValorParametroUtilizaDescricaoLongaProdutos(oidFilial, dbContext);

        // The flag changes only the SELECT expression. A long description is cut to 50 characters,
        // and a null one, or one equal to a blank under SQL Server's padded comparison, falls back
        // to P.DESCR.
        if (valoresParametros)
        {
            modo = @"CASE WHEN C.DESCRICAOLONGA<>' ' THEN LEFT(C.DescricaoLonga,50) ELSE P.DESCR END";
        }
        else
        {
            modo = "P.DESCR";
        }


        // A null or empty list selects every product.
        if (string.IsNullOrEmpty(listaDeProdutos))
        {
            condicao = "1=1";
        }
        else
        {
            // Each entry loses surrounding spaces and quotes, and empty entries are dropped. Inner
            // quotes are doubled before re-quoting, so " 'A1' , B2,," becomes 'A1','B2'.
            decodificador = string.Join(",", listaDeProdutos.Split(',')
                .Select(p => p.Trim().Trim('\''))
                .Where(p => p.Length > 0)
                .Select(p => "'" + p.Replace("'", "''") + "'"));
            condicao = "P.CODPRO IN (" + decodificador + ")";
        }

        // Null or blank IAT, IPPT and tax-situation codes fall back to 'T'. The NCM is rebuilt
        // from characters 1–4, 6–7 and 9–10, so 1234.56.78 becomes 12345678. The CEST keeps its
        // first 7 characters.
        var resultado = ExecutarSQL.Dict($@"SELECT CASE WHEN P.CODINTERNO <> ' ' THEN P.CODINTERNO ELSE P.CODPRO END CODIGOPRODUTO, 
                                                       {modo} DESCRICAOPRODUTO, P.UNID1 UNIDADEPRODUTO, 
                                                       CASE WHEN ISNULL(C.IAT,'') <> ' ' THEN C.IAT ELSE 'T' END IAT, 
                                                       CASE WHEN ISNULL(C.IPPT,'') <> ' ' THEN C.IPPT ELSE 'T' END IPPT, 
                                                       CASE WHEN ISNULL(C.SITUACAOTRIB,'') <> ' ' THEN C.SITUACAOTRIB ELSE 'T' END SITUACAOTRIBUTARIA, 
                                                       P.ALIQICMS ALIQUOTAICMS, P.PRECOVEN VALORUNITARIOOPERACAO, 
                                                       P.INCICMS, P.CM, ISNULL(CFC.PERCIPI,0) PERCIPI, P.ORIGEM, LEFT(C.CODIGOCEST, 7) CODIGOCEST, 
                                                       SUBSTRING(P.CODIGONCM, 1, 4) + SUBSTRING(P.CODIGONCM, 6, 2) + SUBSTRING(P.CODIGONCM, 9, 2) CODIGONCM 
                                                FROM PRODUTOCAD P
                                                LEFT JOIN TABMENSCAD T ON P.CM = T.CM
                                                LEFT JOIN COMPLEMENTOPRODUTO C ON P.CODPRO = C.CODPRO
                                                LEFT JOIN CLAFISCCAD CFC ON CFC.CF = P.CF 
                                                WHERE {condicao} 
                                                ORDER BY P.DESCR ", dbContext);

        // Missing text columns become empty strings. The ICMS rate, unit price and IPI percent are
        // parsed directly, so a value that does not parse throws and is reported through
        // Executar's catch.
        var mercadoriasServicos = resultado.Select(r => new MercadoriasServicosOutput
        {
            CodigoProduto = r["CODIGOPRODUTO"]?.ToString() ?? "",
            CodigoCEST = r["CODIGOCEST"]?.ToString() ?? "",
            CodigoNCM = r["CODIGONCM"]?.ToString() ?? "",
            DescricaoProduto = r["DESCRICAOPRODUTO"]?.ToString() ?? "",
            UnidadeProduto = r["UNIDADEPRODUTO"]?.ToString() ?? "",
            IAT = r["IAT"]?.ToString() ?? "",
            IPPT = r["IPPT"]?.ToString() ?? "",
            SituacaoTributaria = r["SITUACAOTRIBUTARIA"]?.ToString() ?? "",
            AliquotaICMS = float.Parse(r["ALIQUOTAICMS"]),
            ValorUnitarioOperacao = float.Parse(r["VALORUNITARIOOPERACAO"]),
            PercentualIPI = decimal.Parse(r["PERCIPI"]),
            OrigemProduto = r["ORIGEM"]?.ToString() ?? ""
        }).ToList();

        return new ResultadoOperacao<PAFNFCeListarMercadoriasServicosOutput>
        {
            Resultado = new PAFNFCeListarMercadoriasServicosOutput
            {
                MercadoriasServicos = mercadoriasServicos
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
}
