/*
 * Loads the detail rows needed to compute sale cost and markup for a set of orders and invoices.
 * Order numbers and invoice numbers taken from the SaidaTemporaria pairs drive two independent
 * groups of queries. Four queries read order items and orders, and two read invoice items. Each
 * query goes to ConsultarEmLotes together with its key list, and each resulting row is mapped to a
 * typed object. The six lists come back as a tuple, and a list stays empty when its group has no
 * keys.
 */
using Enterprise.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Datasets.Venda.ResumoDeSaida;

public partial class ResumoDeSaidaDataSet
{
    private (
        List<ObjetoFixTotalMercadoriasPedido> objetoFixTotalMercadoriasPedido,
        List<ObjetoFixDadosPedido> objetoFixDadosPedido,
        List<ObjetoFixUltPesqDois> objetoFixUltPesqDois,
        List<ObjetoFixUltPesqTres> objetoFixUltPesqTres,
        List<ObjetoFixDadoProduto> objetoFixDadoProduto,
        List<ObjetoFixUltPesqDoisNf> objetoFixUltPesqDoisNf)
    MontarListasParaCalcularCustoDaVendaEMarkup
    (List<SaidaTemporaria> listaSaidaTemporaria)
    {
        // Only numbers above 7 become keys, so 0 and 7, and also 1 to 6, are dropped. A sales row
        // with NumeroOrdem 0 adds only its order number, and an invoice row with NumeroPedido 0
        // adds only its invoice number. Keys are deduplicated strings.
        var listaNumPed = listaSaidaTemporaria.Where(x => x.NumeroPedido > 7)
            .Select(x => x.NumeroPedido.ToString().Trim()).Distinct().ToList();

        var listaNumOrd = listaSaidaTemporaria.Where(x => x.NumeroOrdem > 7)
            .Select(x => x.NumeroOrdem.ToString().Trim()).Distinct().ToList();

        // These are created before the branch so they come back as empty lists, not null, when
        // listaNumPed is empty.
        var objetoFixTotalMercadoriasPedido = new List<ObjetoFixTotalMercadoriasPedido>();
        var objetoFixDadosPedido = new List<ObjetoFixDadosPedido>();
        var objetoFixUltPesqDois = new List<ObjetoFixUltPesqDois>();
        var objetoFixUltPesqTres = new List<ObjetoFixUltPesqTres>();
        if (listaNumPed.Any())
        {
            string sql;
            // With "S", the substitution-tax value comes from ITEMCLICOMPLEMENTO and is 0 when an
            // item has no complement row. Otherwise every item gets 0.00. Both branches yield the
            // same columns, so the mapping is identical.
            if (ConsiderarValorDeSt.Valor == "S")
            {
                // The doubled braces leave the literal token {LISTA_IN} in the text instead of
                // interpolating it, and ConsultarEmLotes receives it along with the key list.
                sql = $@"SELECT IT.NUMPED, IT.QUANT, IT.PRECO, ISNULL(IC.VALORSUBSTRIBUTARIA, 0) VALORSUBSTRIBUTARIA
                        FROM ITEMCLICAD IT
                        LEFT JOIN ITEMCLICOMPLEMENTO IC ON IT.NUMPED = IC.NUMPED AND IT.ITEM = IC.RITEM
                        WHERE IT.NUMPED IN ({{LISTA_IN}})";
                objetoFixTotalMercadoriasPedido = ConsultarEmLotes(sql, listaNumPed)
                .Select(row => new ObjetoFixTotalMercadoriasPedido
                {
                    NumPed = GetIntValue(row, "NUMPED"),
                    Quant = GetDecimalValue(row, "QUANT"),
                    Preco = GetDecimalValue(row, "PRECO"),
                    ValorSubsTributaria = GetDecimalValue(row, "VALORSUBSTRIBUTARIA")
                }).ToList();
            }
            else
            {
                sql = $@"SELECT IT.NUMPED, IT.QUANT, IT.PRECO, 0.00 VALORSUBSTRIBUTARIA
                        FROM ITEMCLICAD IT
                        WHERE IT.NUMPED IN ({{LISTA_IN}})";
                objetoFixTotalMercadoriasPedido = ConsultarEmLotes(sql, listaNumPed)
                .Select(row => new ObjetoFixTotalMercadoriasPedido
                {
                    NumPed = GetIntValue(row, "NUMPED"),
                    Quant = GetDecimalValue(row, "QUANT"),
                    Preco = GetDecimalValue(row, "PRECO"),
                    ValorSubsTributaria = GetDecimalValue(row, "VALORSUBSTRIBUTARIA")
                }).ToList();
            }

            // Reads order items with SITFAT 0, 1 or 2, joined to their order by branch and number.
            // DESCONTO and FRETEORC are order-level values repeated on every item row.
            // DATACANCELAMENTO is null when no complement row exists.
            var sql2 = $@"SELECT PE.NUMPED, IT.CODPRO, IT.PRECOCOMP, IT.PRECO, IT.QUANT, PE.DESCONTO,
                    PE.FRETEORC VALFRETE, IT.VALORIPI, ISNULL(IC.VALORSUBSTRIBUTARIA,
                    CAST(0 AS NUMERIC(15,2))) VALORSUBSTRIBUTARIA, PE.SITVEN, IT.SITFAT,
                    IC.DATACANCELAMENTO
                    FROM ITEMCLICAD IT
                    JOIN PEDICLICAD PE ON (PE.FILIAL = IT.FILIAL AND PE.NUMPED = IT.NUMPED)
                    LEFT JOIN ITEMCLICOMPLEMENTO IC ON (PE.NUMPED = IC.NUMPED AND IT.ITEM = IC.RITEM)
                    WHERE PE.NUMPED IN ({{LISTA_IN}})
                    AND IT.SITFAT IN (0, 1, 2)";
            objetoFixDadosPedido = ConsultarEmLotes(sql2, listaNumPed)
            .Select(row => new ObjetoFixDadosPedido
            {
                NumPed = GetIntValue(row, "NUMPED"),
                Codpro = GetStringValue(row, "CODPRO"),
                PrecoComp = GetDecimalValue(row, "PRECOCOMP"),
                Preco = GetDecimalValue(row, "PRECO"),
                Quant = GetDecimalValue(row, "QUANT"),
                Desconto = GetDecimalValue(row, "DESCONTO"),
                ValFrete = GetDecimalValue(row, "VALFRETE"),
                ValIpi = GetDecimalValue(row, "VALORIPI"),
                ValorSubsTributaria = GetDecimalValue(row, "VALORSUBSTRIBUTARIA"),
                SitVen = GetStringValue(row, "SITVEN"),
                SitFat = GetIntValue(row, "SITFAT"),
                DataCancelamento = GetDateTimeValue(row, "DATACANCELAMENTO"),
            }).ToList();


            // Unlike the previous query, PRECOCOMP here is the product's purchase price from
            // PRODUTOCAD, and items with SITFAT 2 are excluded.
            var sql3 = $@"SELECT IT.NUMPED, PR.PRECOCOMP, IT.CODPRO, IT.QUANT
                    FROM ITEMCLICAD IT
                    JOIN PRODUTOCAD PR ON (IT.CODPRO = PR.CODPRO)
                    WHERE IT.NUMPED IN ({{LISTA_IN}})
                    AND IT.SITFAT IN (0,1) ";
            objetoFixUltPesqDois = ConsultarEmLotes(sql3, listaNumPed).Select(row => new ObjetoFixUltPesqDois
            {
                NumPed = GetIntValue(row, "NUMPED"),
                PrecoComp = GetDecimalValue(row, "PRECOCOMP"),
                CodPro = GetStringValue(row, "CODPRO"),
                Quant = GetDecimalValue(row, "QUANT")
            }).ToList();

            // Returns one order date per order number.
            var sql4 = $@"SELECT NUMPED, DTPEDIDO
                    FROM PEDICLICAD
                    WHERE NUMPED IN ({{LISTA_IN}})";
            objetoFixUltPesqTres = ConsultarEmLotes(sql4, listaNumPed).Select(row => new ObjetoFixUltPesqTres
            {
                NumPed = GetIntValue(row, "NUMPED"),
                DtPedido = GetDateTimeValue(row, "DTPEDIDO")
            }).ToList();
        }

        var objetoFixDadoProduto = new List<ObjetoFixDadoProduto>();
        var objetoFixUltPesqDoisNf = new List<ObjetoFixUltPesqDoisNf>();
        if (listaNumOrd.Any())
        {
            // SITVEN comes from the invoice header: '2' when DTCANCEL is null and '3' when the
            // invoice was cancelled. The inner join leaves out items whose product has no
            // PRODUTOCAD row.
            var sql5 = $@"SELECT NF.NUMORD, PR.PRECOCOMP, NF.QUANT, NF.PRECO, NFC.DESCONTO,
                    CASE WHEN NFC.DTCANCEL IS NULL THEN '2' ELSE '3' END SITVEN
                    FROM PRODUTOCAD PR
                    JOIN ITNFSAICAD NF ON (PR.CODPRO = NF.CODPRO)
                    JOIN NFSAIDACAD NFC ON (NF.NUMORD = NFC.NUMORD)
                    WHERE NF.NUMORD IN ({{LISTA_IN}}) ";
            objetoFixDadoProduto = ConsultarEmLotes(sql5, listaNumOrd).Select(row => new ObjetoFixDadoProduto
            {
                NumOrd = GetIntValue(row, "NUMORD"),
                PrecoComp = GetDecimalValue(row, "PRECOCOMP"),
                Quant = GetDecimalValue(row, "QUANT"),
                Preco = GetDecimalValue(row, "PRECO"),
                Desconto = GetDecimalValue(row, "DESCONTO"),
                SitVen = GetStringValue(row, "SITVEN"),
            }).ToList();

            // Yields the CodPro, Quant and PrecoComp values that CalcularCustoComPesquisaNf reads,
            // plus the emission date and invoice number.
            var sql6 = $@"SELECT P.PRECOCOMP, I.CODPRO, I.QUANT, I.DTEMIS, I.NUMORD
                    FROM ITNFSAICAD I
                    JOIN PRODUTOCAD P ON (P.CODPRO = I.CODPRO) 
                    WHERE I.NUMORD IN ({{LISTA_IN}})";
            objetoFixUltPesqDoisNf = ConsultarEmLotes(sql6, listaNumOrd).Select(row => new ObjetoFixUltPesqDoisNf
            {
                PrecoComp = GetDecimalValue(row, "PRECOCOMP"),
                CodPro = GetStringValue(row, "CODPRO"),
                Quant = GetDecimalValue(row, "QUANT"),
                DtEmis = GetDateTimeValue(row, "DTEMIS"),
                NumOrd = GetIntValue(row, "NUMORD"),
            }).ToList();
        }

        return (objetoFixTotalMercadoriasPedido, objetoFixDadosPedido, objetoFixUltPesqDois, objetoFixUltPesqTres, objetoFixDadoProduto, objetoFixUltPesqDoisNf);
    }
}
