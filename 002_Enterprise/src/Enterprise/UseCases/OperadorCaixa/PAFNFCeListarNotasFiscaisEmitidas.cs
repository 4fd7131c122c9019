/*
 * Lists the model 65 invoices of one branch issued within a date range, one row per invoice and
 * whatever their contingency flag; that flag is returned as TipoEmissaoDaNota. Executar wraps
 * ObterNoBanco and turns any exception into an error result. ObterNoBanco runs a single SQL query
 * through ExecutarSQL.Dict, in which subqueries total each invoice's item discounts and additions.
 * It then maps every row into an NFVendasOutput and returns the list with status SUCESSO.
 */
using Enterprise.DB;
using System.Globalization;
using Enterprise.Utils;

namespace Enterprise.UseCases.OperadorCaixa;

public class PAFNFCeListarNotasFiscaisEmitidas
{
    public ResultadoOperacao<PAFNFCeListarNotasFiscaisEmitidasOutput> Executar(int oidFilial, string CodigoFilial, DateTime DataInicial, DateTime DataFinal, EnterpriseDBContext dbContext)
    {
        try
        {
            return ObterNoBanco(oidFilial, CodigoFilial, DataInicial, DataFinal, dbContext);
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<PAFNFCeListarNotasFiscaisEmitidasOutput>.Obter(e);
        }
    }

    public ResultadoOperacao<PAFNFCeListarNotasFiscaisEmitidasOutput> ObterNoBanco(int oidFilial, string CodigoFilial, DateTime DataInicial, DateTime DataFinal, EnterpriseDBContext dbContext)
    {

        // Prepares the literals the same way as the contingency listing: invariant yyyyMMdd dates
        // and doubled apostrophes in the branch code.
        var dataInicialString = DataInicial.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        var dataFinalString = DataFinal.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        var codigoFilialSql = CodigoFilial?.Replace("'", "''");

        // Each subquery sums ITNFSAICOMPLEMENTO over all items of the invoice, reducing item
        // discounts and the four addition columns to one value per note. The LEFT JOIN keeps
        // invoices with no matching client, whose identifier becomes ''. The status filter keeps
        // updated uncancelled notes and non-updated cancelled ones that have a non-empty access
        // key.
        var rtList = ExecutarSQL.Dict($@"SELECT FL.CGC CNPJFILIAL, NF.DTEMIS, CP.FLAGEMITCONTINGENCIA, NF.NUMNOTA, NF.SERIE, 
                                                       CP.CHAVEDEACESSONFE, ISNULL(CL.IDENTIFICADOR,'') IDENTIFICADOR, NF.VALCONTAB, 
                                                       (SELECT SUM(ISNULL(ITNF1.VALORDESCONTO,0)) 
                                                        FROM ITNFSAICOMPLEMENTO ITNF1 WHERE ITNF1.NUMORD=NF.NUMORD) VALORDESCONTO, 
                                                       (SELECT SUM(ISNULL(ITNF2.ValorAcrescimo,0) + ISNULL(ITNF2.ValorDespIncl,0) + 
                                                               ISNULL(ITNF2.ValorFrete,0) + ISNULL(ITNF2.ValorSeguro,0)) 
                                                        FROM ITNFSAICOMPLEMENTO ITNF2 WHERE ITNF2.NUMORD=NF.NUMORD) VALORACRESCIMO 
                                                FROM NFSAIDACAD NF 
                                                JOIN COMPLEMENTONFSAIDA CP ON NF.NUMORD = CP.NUMORD 
                                                JOIN FILIALCAD FL ON NF.FILIAL = FL.FILIAL 
                                                LEFT JOIN CLIENTE_R CL ON NF.CODCLIE = CL.OID 
                                                WHERE NF.FILIAL = '{codigoFilialSql}'
                                                  AND NF.dtemis >= '{dataInicialString}' AND NF.dtemis <= '{dataFinalString}'
                                                  AND NF.modelonf = '65' 
                                                  AND((NF.ATUALIZ = 1 AND NF.dtcancel IS NULL) OR (NF.atualiz = 0 AND NF.dtcancel IS NOT NULL)) 
                                                  AND CP.CHAVEDEACESSONFE <> '' 
                                                ORDER BY NF.DTEMIS, NF.NUMNOTA", dbContext);

        // VALCONTAB is taken as the net value, so the subtotal rebuilds the gross amount by adding
        // back the discount and removing the additions. For example, VALCONTAB 95.00, discount
        // 10.00 and additions 5.00 give 95.00 + 10.00 - 5.00 = 100.00.
        List<NFVendasOutput> NFVendasOutput = rtList.Select(r => new NFVendasOutput
                                                                 {
                                                                    DataEmissaoNF = DateTime.Parse(r["DTEMIS"]?.ToString()!)
                                                                    ,NumeroNota = r["NUMNOTA"]?.ToString() ?? ""
                                                                    ,SerieNota = r["SERIE"]?.ToString() ?? ""
                                                                    ,SubTotalDaNota = Decimal.Parse(r["VALCONTAB"]!) + Decimal.Parse(r["VALORDESCONTO"]!) - Decimal.Parse(r["VALORACRESCIMO"]!)
                                                                    ,DescontoDaNota = Decimal.Parse(r["VALORDESCONTO"]!)
                                                                    ,ValorAcrescimo = Decimal.Parse(r["VALORACRESCIMO"]!)
                                                                    ,ValorTotalLiquido = Decimal.Parse(r["VALCONTAB"]!)
                                                                    ,TipoEmissaoDaNota = r["FLAGEMITCONTINGENCIA"]?.ToString() ?? ""
                                                                    ,ChaveDeAcessoDaNota = r["CHAVEDEACESSONFE"]?.ToString() ?? ""
                                                                    ,CpfCnpjDoClienteDaNota = r["IDENTIFICADOR"]?.ToString() ?? ""
        }).ToList();

        // Returns success even when no invoice matched; NFVendas is then an empty list.
        return new ResultadoOperacao<PAFNFCeListarNotasFiscaisEmitidasOutput>
        { 
            Resultado = new PAFNFCeListarNotasFiscaisEmitidasOutput
            {
                 NFVendas = NFVendasOutput
            }
            ,Erro = null
            ,Status = StatusOperacao.SUCESSO
        }; 
    }
}

/// <summary>
/// NFVendas is declared nullable, but ObterNoBanco always fills it.
/// </summary>
public record PAFNFCeListarNotasFiscaisEmitidasOutput
{
    public List<NFVendasOutput>? NFVendas { get; set; }
}
