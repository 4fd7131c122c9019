/*
 * Lists, item by item, the model 65 invoices of one branch whose complement carries contingency
 * flag 9, within an emission date range. Executar only wraps ObterNoBanco. ObterNoBanco reads two
 * branch parameters through GerarArquivosPAFNFCe to pick the SQL expressions for product code and
 * description, then runs one SQL query through ExecutarSQL.Dict. It maps each returned row into an
 * NFContingenciaOutput, computing discount, addition and net totals in C#, and returns them in a
 * ResultadoOperacao with status SUCESSO.
 */
using Enterprise.DB;
using System.Globalization;
using Enterprise.Utils;

namespace Enterprise.UseCases.OperadorCaixa;

public class PAFNFCeListarNFCeEmitidasContingencia
{
    /// <summary>
    /// Runs the query without letting an exception escape: a parse or database failure is turned
    /// into a ResultadoOperacao by ObterResultadoOperacaoParaExcecao.
    /// </summary>
    public ResultadoOperacao<PAFNFCeListarNFCeEmitidasContingenciaOutput> Executar(int oidFilial, string CodigoFilial, DateTime DataInicial, DateTime DataFinal, EnterpriseDBContext dbContext)
    {
        try
        {
            return ObterNoBanco(oidFilial, CodigoFilial, DataInicial, DataFinal, dbContext);
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<PAFNFCeListarNFCeEmitidasContingenciaOutput>.Obter(e);
        }
    }

    public ResultadoOperacao<PAFNFCeListarNFCeEmitidasContingenciaOutput> ObterNoBanco(int oidFilial, string CodigoFilial, DateTime DataInicial, DateTime DataFinal, EnterpriseDBContext dbContext)
    {

        // These hold raw SQL expressions, not values. They are spliced into the SELECT list and
        // aliased as CODIGOPRODUTO or DESCRICAOPRODUTO, so the mapping reads the same column names
        // whichever branch is taken.
        string strCodigoProduto = "";
        string strDescricaoProduto = "";
        var service = new GerarArquivosPAFNFCe();

        // Dates are written as yyyyMMdd with the invariant culture, so the literal compared with
        // NF.dtemis does not depend on regional settings. Only the date part of each DateTime is
        // kept.
        var dataInicialString = DataInicial.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        var dataFinalString = DataFinal.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        // Apostrophes are doubled so the branch code stays one single-quoted SQL literal. A null
        // CodigoFilial stays null and interpolates as an empty literal.
        var codigoFilialSql = CodigoFilial?.Replace("'", "''");

        // When this branch parameter is true, the product's internal code is reported; otherwise
        // the code stored on the invoice item is used.
        if (service.ObterValorParametroEmissaoNFCeReferenciaProdutoProdutos(oidFilial, dbContext))
        {
            strCodigoProduto = "PD.CODINTERNO";
        }
		else
		{
            strCodigoProduto = "IT.CODPRO";
        }

        // With long descriptions on, the long text is cut to 100 characters. A null or blank long
        // description falls back to PD.DESCR through the ELSE branch.
        if (service.ObterValorParametroUtilizaDescricaoLongaProdutos(oidFilial, dbContext))
        {
            strDescricaoProduto = "CASE WHEN CPD.DESCRICAOLONGA <>' ' THEN LEFT(CPD.DESCRICAOLONGA,100) ELSE PD.DESCR END";
        }
        else
        {
            strDescricaoProduto = "PD.DESCR";
        }
        // Returns one row per invoice item. Rows must have model 65, contingency flag 9 and a
        // non-empty access key, and must be either updated with no cancel date or non-updated with
        // a cancel date. Inner joins drop items lacking a complement, product or product
        // complement row. ISNULL turns missing monetary columns into 0 before they reach
        // Decimal.Parse.
        var rtList = ExecutarSQL.Dict($@"SELECT NF.DTEMIS, IT.ITEM, IT.QUANT, IT.PRECO, IT.UNIDADE, NF.NUMNOTA, IT.CT,
                                                       {strCodigoProduto} CODIGOPRODUTO, {strDescricaoProduto} DESCRICAOPRODUTO, NF.SERIE, 
                                                       ISNULL(ITC.VALORACRESCIMO,0) VALORACRESCIMO, ISNULL(ITC.VALORFRETE,0) VALORFRETE, 
                                                       ISNULL(ITC.VALORDESPINCL,0) VALORDESPINCL,  ISNULL(ITC.VALORSEGURO,0) VALORSEGURO, 
                                                       ISNULL(IT.ALIQICMS,0) ALIQICMS, ISNULL(ITC.VALORDESCONTO,0) VALORDESCONTO, 
                                                       ISNULL(IT.VALDESC,0) VALDESC, CP.CHAVEDEACESSONFE
                                                FROM NFSAIDACAD NF 
                                                JOIN COMPLEMENTONFSAIDA CP ON CP.NUMORD = NF.NUMORD 
                                                JOIN FILIALCAD FL ON FL.FILIAL = NF.FILIAL 
                                                JOIN ITNFSAICAD IT ON IT.NUMORD = NF.NUMORD 
                                                JOIN ITNFSAICOMPLEMENTO ITC ON ITC.NUMORD = IT.NUMORD AND ITC.ITEM = IT.ITEM 
                                                JOIN PRODUTOCAD PD ON PD.CODPRO = IT.CODPRO 
                                                JOIN COMPLEMENTOPRODUTO CPD ON CPD.CODPRO = PD.CODPRO 
                                                WHERE NF.FILIAL = '{codigoFilialSql}'
                                                  AND NF.dtemis >= '{dataInicialString}' AND NF.dtemis <= '{dataFinalString}'
                                                  AND NF.modelonf = '65' 
                                                  AND CP.FlagEmitContingencia = 9 
                                                  AND ( (NF.ATUALIZ = 1 AND NF.dtcancel IS NULL) OR 
                                                        (NF.atualiz = 0 AND NF.dtcancel IS NOT NULL) )
                                                  AND CP.CHAVEDEACESSONFE <> '' 
                                                ORDER BY NF.DTEMIS, NF.NUMNOTA", dbContext);


        // Numeric columns arrive as strings and are parsed with the current culture. TotalLiquido
        // is quantity times price, minus both discounts, plus the four additions: QUANT 2, PRECO
        // 10.00, discounts 1.50 + 0.50 and freight 1.00 give 20.00 - 2.00 + 1.00 = 19.00.
        List<NFContingenciaOutput> NFContingenciaOutput = rtList.Select(r => new NFContingenciaOutput
                                                                    {
                                                                         DataEmissaoNF = DateTime.Parse(r["DTEMIS"]?.ToString()!)
                                                                        ,NumeroNota = r["NUMNOTA"]?.ToString() ?? ""
                                                                        ,SerieNota = r["SERIE"]?.ToString() ?? ""
                                                                        ,NumeroItem = r["ITEM"]?.ToString() ?? ""
                                                                        ,CodigoProduto = r["CODIGOPRODUTO"]?.ToString() ?? "" 
                                                                        ,DescricaoProduto = r["DESCRICAOPRODUTO"]?.ToString() ?? ""
                                                                        ,Quantidade = Decimal.Parse(r["QUANT"]!)
                                                                        ,UnidadeProduto = r["UNIDADE"]?.ToString() ?? ""
                                                                        ,ValorUnitario = Decimal.Parse(r["PRECO"]!)
                                                                        ,ValorDesconto = Decimal.Parse(r["VALORDESCONTO"]!) + Decimal.Parse(r["VALDESC"]!)
                                                                        ,ValorAcrescimo = Decimal.Parse(r["VALORACRESCIMO"]!) + Decimal.Parse(r["VALORDESPINCL"]!) + Decimal.Parse(r["VALORFRETE"]!) + Decimal.Parse(r["VALORSEGURO"]!)
                                                                        ,ChaveDeAcessoNFe = r["CHAVEDEACESSONFE"]?.ToString() ?? ""
                                                                        ,CodigoTributario = r["CT"]?.ToString() ?? ""
                                                                        ,AliquotaICMS = Decimal.Parse(r["ALIQICMS"]!.ToString()!)
                                                                        ,TotalLiquido = (Decimal.Parse(r["QUANT"]!) * Decimal.Parse(r["PRECO"]!)) - (Decimal.Parse(r["VALORDESCONTO"]!) + Decimal.Parse(r["VALDESC"]!)) + (Decimal.Parse(r["VALORACRESCIMO"]!) + Decimal.Parse(r["VALORDESPINCL"]!) + Decimal.Parse(r["VALORFRETE"]!) + Decimal.Parse(r["VALORSEGURO"]!))

                                                                    }).ToList();



        // An empty query result still yields SUCESSO with an empty list.
        return new ResultadoOperacao<PAFNFCeListarNFCeEmitidasContingenciaOutput>
        { 
            Resultado = new PAFNFCeListarNFCeEmitidasContingenciaOutput
            { 
                NFContingencia = NFContingenciaOutput
            }
            ,Erro = null
            ,Status = StatusOperacao.SUCESSO
        }; 
    }
}

public record PAFNFCeListarNFCeEmitidasContingenciaOutput
{
    public List<NFContingenciaOutput>? NFContingencia { get; set; }
}

/// <summary>
/// Holds one invoice item line of the contingency listing. The mapping in ObterNoBanco sets its
/// string fields to "" instead of null.
/// </summary>
public record NFContingenciaOutput
{
    public DateTime DataEmissaoNF { get; set; }
    public string NumeroItem { get; set; }
    public string CodigoProduto { get; set; }
    public string DescricaoProduto { get; set; }
    public decimal Quantidade { get; set; }
    public string UnidadeProduto { get; set; }
    public decimal ValorUnitario { get; set; }
    public decimal ValorDesconto { get; set; }
    public decimal ValorAcrescimo { get; set; }
    public decimal TotalLiquido { get; set; }
    public string NumeroNota { get; set; }
    public string SerieNota { get; set; }
    public string ChaveDeAcessoNFe { get; set; }
    public string CodigoTributario { get; set; }
    public decimal AliquotaICMS { get; set; }
}
