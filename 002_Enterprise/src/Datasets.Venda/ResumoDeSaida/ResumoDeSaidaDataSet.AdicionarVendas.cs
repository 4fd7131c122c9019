/*
 * Adds sales-order rows to the output list, then turns that list into pairs of order and invoice
 * numbers. AdicionarVendas runs one aggregate query over the latest revision of each order. It
 * appends the rows to the list it receives, so the caller's list is changed and then returned.
 * ObterSaidasTemporarias maps every entry, sales rows and invoice rows alike, to a NumPed/NumOrd
 * pair. MontarListasParaCalcularCustoDaVendaEMarkup uses those pairs as query keys.
 */
using Enterprise.DB;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Datasets.Venda.ResumoDeSaida;

public partial class ResumoDeSaidaDataSet
{
    private static List<ObjetoNfSai> AdicionarVendas(List<ObjetoNfSai> resultadoNotaFiscalSaida, string wherePedido, EnterpriseDBContext dbContext)
    {
        // Sales rows carry no invoice data, so NUMNOTA and NUMORD are 0, SERIE is one space, and
        // VALNFCHE, VALENTRAD and COMISSAO are 0.00. The subquery keeps only the VENDASSCAD row
        // with the highest NUMORD for each order. wherePedido is pasted after the last condition,
        // so it must be empty or begin with AND. NOMEFILIAL is filled only when TPO starts with
        // '9' and DESTINO matches a branch.
        var query2 = @$"SELECT PD.CODVEND, SUM(PD.VALPED) VALCONTAB, 0.00 AS VALNFCHE, 0.00 AS VALENTRAD,
                SUM(PD.DESCONTO) AS DESCONTO, 0.00 AS COMISSAO, SUM(VD.FRETEORC) AS VALFRETE, 
                SUM(PD.OUTRASDESPESASINCLUSAS) AS OUTRASDESPESASINCLUSAS, SUM(PD.VALSEGURO) AS VALSEGURO,
                0 AS NUMNOTA, VD.NUMPED, 0 AS NUMORD, SPACE(1) AS SERIE, PD.TPO,
                P.RAZAOSOCIAL, I.NOME NOMEPESSOA, F2.NOME NOMEFILIAL
                FROM VENDASSCAD VD
                    JOIN PEDICLICAD PD ON (VD.NUMPED = PD.NUMPED)
                    JOIN FILIALCAD FL ON (VD.FILIAL = FL.FILIAL)
                    LEFT JOIN FILIALCAD F2 ON LEFT(PD.TPO,1) = '9' AND PD.DESTINO = F2.FILIAL
                    LEFT JOIN ITEM I ON PD.CODCLIE = I.OID
                    LEFT JOIN PESSOA P ON PD.CODCLIE = P.OID
                WHERE VD.NUMPED NOT IN (0, 7)
                AND VD.NUMORD IN (SELECT MAX(A.NUMORD)
                                    FROM VENDASSCAD A
                                    WHERE A.NUMPED = VD.NUMPED)
                {wherePedido}
                GROUP BY PD.CODVEND, PD.TPO, VD.NUMPED, PD.TPO, P.RAZAOSOCIAL, I.NOME, F2.NOME ";


        var dados2 = ExecutarSQL.DictAsObject(query2, dbContext).Select(row => new ObjetoNfSai
        {
            CodVend = GetStringValue(row, "CODVEND"),
            ValContab = GetDecimalValue(row, "VALCONTAB"),
            ValNfChe = GetDecimalValue(row, "VALNFCHE"),
            ValEntrad = GetDecimalValue(row, "VALENTRAD"),
            Desconto = GetDecimalValue(row, "DESCONTO"),
            Comissao = GetDecimalValue(row, "COMISSAO"),
            ValFrete = GetDecimalValue(row, "VALFRETE"),
            OutrasDespesasInclusas = GetDecimalValue(row, "OUTRASDESPESASINCLUSAS"),
            ValSeguro = GetDecimalValue(row, "VALSEGURO"),
            NumNota = GetStringValue(row, "NUMNOTA"),
            NumPed = GetIntValue(row, "NUMPED"),
            NumOrd = GetIntValue(row, "NUMORD"),
            Serie = GetStringValue(row, "SERIE"),
            Tpo = GetStringValue(row, "TPO"),
            RazaoSocial = GetStringValue(row, "RAZAOSOCIAL"),
            NomePessoa = GetStringValue(row, "NOMEPESSOA"),
            NomeFilial = GetStringValue(row, "NOMEFILIAL")
        }).ToList();

        foreach (var item in dados2)
        {
            resultadoNotaFiscalSaida.Add(item);
        }

        return resultadoNotaFiscalSaida;
    }

    private List<SaidaTemporaria> ObterSaidasTemporarias(List<ObjetoNfSai> resultadoNotaFiscalSaida)
    {
        var list = new List<SaidaTemporaria>();

        foreach (var item in resultadoNotaFiscalSaida)
        {
            // Each entry gives exactly one pair, in list order, and duplicate pairs are kept.
            list.Add(new SaidaTemporaria()
            {
                NumeroPedido = item.NumPed,
                NumeroOrdem = item.NumOrd
            });
        }
        return list;
    }
}
