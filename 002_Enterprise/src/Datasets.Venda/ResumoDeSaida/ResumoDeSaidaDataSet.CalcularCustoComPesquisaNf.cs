/*
 * Totals the cost of invoice items, preferring the latest price research for each product over the
 * item's own purchase price. One query fetches, for each product code, the newest Pesquisa row
 * from that product's own supplier dated on or before dataPesquisa. Ties on date go to the higher
 * OID. The loop then sums quantity times the chosen cost.
 */
using Enterprise.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Datasets.Venda.ResumoDeSaida;

public partial class ResumoDeSaidaDataSet
{
    private decimal CalcularCustoComPesquisaNf(List<ObjetoFixUltPesqDoisNf> dadosItems, DateTime? dataPesquisa)
    {
        // Returns zero without querying when there are no items or no date.
        if (dadosItems == null || !dadosItems.Any() || !dataPesquisa.HasValue)
        {
            return decimal.Zero;
        }

        decimal custoVenda;

        custoVenda = 0;
        // 2- CALCULAR O CUSTO COM PESQUISA NOTA FISCAL

        var listaCodpros = dadosItems.Select(x => $"'{x.CodPro?.Replace("'", "''")}'");

        string resultadoJoin = string.Join(",", listaCodpros);

        var sql = $@"
            SELECT CodigoExterno, ValorCusto
            FROM (SELECT PE.OID, PE.CriadoEm, PE.CodigoExterno, PE.ValorCusto,
                    ROW_NUMBER() OVER (PARTITION BY PE.CodigoExterno ORDER BY PE.CriadoEm DESC, PE.OID DESC) AS Ordem
                FROM Pesquisa PE
                 JOIN ProdutoCad PR on PE.CodigoExterno = PR.CodPro 
                WHERE PR.CodPro IN ({resultadoJoin})
                AND PE.rFornecedor = PR.CodFor 
                AND PE.CriadoEm <= {SqlHelper.FormatarDataSql(dataPesquisa)} ) X
            WHERE Ordem = 1";

        var pesquisaNF = ExecutarSQL.DictAsObject(sql,
            dbContext)
            .Select(row => new
            {
                CodigoExterno = GetStringValue(row, "CodigoExterno"),
                ValorCusto = GetDecimalValue(row, "ValorCusto")
            }).ToList();

        foreach (var item in dadosItems)
        {
            var itemPesquisa = pesquisaNF.FirstOrDefault(p => p.CodigoExterno == item.CodPro);

            var custoNF = itemPesquisa?.ValorCusto ?? decimal.Zero;

            // A research cost of zero, or no research row at all, falls back to PrecoComp. For
            // example, Quant 3 with no research and PrecoComp 10 adds 30.
            var custoFinal = custoNF == decimal.Zero ? item.PrecoComp : custoNF;
            custoVenda += item.Quant * custoFinal;
        }

        return custoVenda;
    }
}
