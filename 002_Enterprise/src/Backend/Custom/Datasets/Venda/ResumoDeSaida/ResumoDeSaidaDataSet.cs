/*
 * Builds the figures for a sales summary: for one order (or, when the order number is 0 or 7, one
 * invoice entry keyed by NumOrd) it totals sale value and cost, can replace the cost with the
 * latest supplier research price, and derives markup and projection. GravarDevolucoes handles
 * returns. It reads NfEntraCad notes that pass the report filters, picks a value and a seller for
 * each note, and passes each one to GravarDev and CalcularValorPorItem, which append to the shared
 * listaArquivoTemporario. The ConsiderarFreteNoValorDaVenda, UtilizaCustoDaUltimaPesquisa and
 * AcrescentarClienteDaNfPedido parameters are each compared with "S" to switch branches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Datasets.Lib;
using Enterprise.DB;

namespace Enterprise.Datasets.Venda.ResumoDeSaida
{
    public partial class ResumoDeSaidaDataSet : Dataset<ResumoDeSaidaDataSet>
    {
        /// <summary>
        /// Works only on the preloaded lists passed in, and goes to the database only through
        /// CalcularCustoUltimaPesquisa. The returned tuple is positional: the third slot holds
        /// totalMercadoriasPendente and the last holds valFrete. valFrete is recomputed when
        /// freight is considered and there are order rows; otherwise the argument comes back
        /// unchanged.
        /// </summary>
        private (decimal custoDaVenda, decimal markup, decimal valorVendasSemST, decimal valorSubsTributaria, decimal projecao, decimal markupProjetado) CalcularCustoDaVendaEMarkup(
            int numPed, int numOrd, decimal valFrete, bool consideraIPI, bool consideraST, 
            List<ObjetoFixTotalMercadoriasPedido> fixTotalMercadoriasPedido,
            List<ObjetoFixDadosPedido> fixDadosPedido,
            List<ObjetoFixDadoProduto> fixDadosProduto,
            List<ObjetoFixUltPesqDois> fixUltPesDois,
            List<ObjetoFixUltPesqTres> fixUltPesqTres,
            List<ObjetoFixUltPesqDoisNf> fixUltPesqDoisNf)
        {
            decimal totalMercadoriasPedido = 0;
            decimal totalMercadoriaEmPrecoFornecedor = 0;
            decimal totalMercadoriasPendente = 0;
            decimal custoMercadoriasPendente = 0;
            decimal desconto = 0;
            decimal custoDaVenda = 0;
            decimal markup;
            decimal valorSubsTributaria = 0;
            DateTime? dataPesquisa = null;

            // Order numbers 0 and 7 are not looked up as orders. Those rows are read from
            // fixDadosProduto by numOrd instead.
            if (!new[] { 0, 7 }.Contains(numPed))
            {
                // The order total includes each item's ValorSubsTributaria. It is the denominator
                // for prorating the discount and the freight below.
                totalMercadoriasPedido = fixTotalMercadoriasPedido
                    .Where(x => x.NumPed == numPed)
                    .Sum(x => x.Quant * x.Preco + x.ValorSubsTributaria);

                var dadosPedidoItems = fixDadosPedido.Where(x => x.NumPed == numPed).ToList();
                if (dadosPedidoItems.Any())
                {
                    // Cost counts only rows whose SitVen is not "3" and whose SitFat is not 2. The
                    // sale totals below take every row.
                    custoMercadoriasPendente = dadosPedidoItems
                        .Where(x => x.SitVen != "3" && x.SitFat != 2)
                        .Sum(x => x.PrecoComp * x.Quant);

                    // The flags choose whether ValIpi and/or ValorSubsTributaria are added per
                    // item. valorSubsTributaria uses the same formula in each branch, but only
                    // over rows that IntervaloDeDatas accepts.
                    if (consideraIPI && consideraST)
                    {
                        totalMercadoriaEmPrecoFornecedor = dadosPedidoItems.Sum(x => x.Preco * x.Quant + x.ValIpi + x.ValorSubsTributaria);
                        valorSubsTributaria = dadosPedidoItems.Where(x => IntervaloDeDatas(x.DataCancelamento)).Sum(x => x.Preco * x.Quant + x.ValIpi + x.ValorSubsTributaria);
                    }
                    else if (consideraIPI)
                    {
                        totalMercadoriaEmPrecoFornecedor = dadosPedidoItems.Sum(x => x.Preco * x.Quant + x.ValIpi);
                        valorSubsTributaria = dadosPedidoItems.Where(x => IntervaloDeDatas(x.DataCancelamento)).Sum(x => x.Preco * x.Quant + x.ValIpi);
                    }
                    else if (consideraST)
                    {
                        totalMercadoriaEmPrecoFornecedor = dadosPedidoItems.Sum(x => x.Preco * x.Quant + x.ValorSubsTributaria);
                        valorSubsTributaria = dadosPedidoItems.Where(x => IntervaloDeDatas(x.DataCancelamento)).Sum(x => x.Preco * x.Quant + x.ValorSubsTributaria);
                    }
                    else
                    {
                        totalMercadoriaEmPrecoFornecedor = dadosPedidoItems.Sum(x => x.Preco * x.Quant);
                        valorSubsTributaria = dadosPedidoItems.Where(x => IntervaloDeDatas(x.DataCancelamento)).Sum(x => x.Preco * x.Quant);
                    }

                    // Desconto is read from the first row only, so it is treated as one value for
                    // the whole order.
                    desconto = dadosPedidoItems.FirstOrDefault()?.Desconto ?? 0;
                    // Prorates the order discount by the share of the supplier-price total in the
                    // order total. For example, desconto 10, supplier total 500 and order total
                    // 1000 give 10 * 0.5 = 5.00. A zero order total yields 0 and avoids division
                    // by zero.
                    decimal descontoACalcular = totalMercadoriasPedido == 0 ? 0 : Math.Round(desconto * (totalMercadoriaEmPrecoFornecedor / totalMercadoriasPedido), 2);
                    totalMercadoriasPendente = totalMercadoriaEmPrecoFornecedor - descontoACalcular;

                    custoDaVenda = custoMercadoriasPendente;

                    // Freight uses the same proration as the discount and replaces the valFrete
                    // argument.
                    if (ConsiderarFreteNoValorDaVenda.Valor == "S")
                    {
                        decimal frete = dadosPedidoItems.FirstOrDefault()?.ValFrete ?? 0;
                        valFrete = totalMercadoriasPedido == 0 ? 0 : Math.Round(frete * (totalMercadoriaEmPrecoFornecedor / totalMercadoriasPedido), 2);
                    }

                    if (UtilizaCustoDaUltimaPesquisa.Valor == "S")
                    {
                        // Only the first matching research row is used. Its date later limits
                        // which research prices count.
                        var ppped = fixUltPesqTres.FirstOrDefault(x => x.NumPed == numPed);
                        dataPesquisa = ppped?.DtPedido;
                    }
                }
            }
            else
            {
                var dadosProdutos = fixDadosProduto.Where(x => x.NumOrd == numOrd).ToList();
                if (dadosProdutos.Any())
                {
                    // The cost here skips only SitVen "3" and has no SitFat filter.
                    custoDaVenda = dadosProdutos
                        .Where(x => x.SitVen != "3")
                        .Sum(x => x.PrecoComp * x.Quant);
                    totalMercadoriasPendente = dadosProdutos.Sum(x => x.Preco * x.Quant);
                    desconto = dadosProdutos.FirstOrDefault()?.Desconto ?? 0;
                    // In this branch the discount is subtracted whole rather than prorated.
                    totalMercadoriasPendente -= desconto;

                    if (UtilizaCustoDaUltimaPesquisa.Valor == "S")
                    {
                        var ppnf = fixUltPesqDoisNf.FirstOrDefault(x => x.NumOrd == numOrd);
                        dataPesquisa = ppnf?.DtEmis;
                    }
                }
            }

            // The research cost replaces the item cost only when a date was found and the sum is
            // positive. A zero sum keeps the cost from the item rows.
            if (UtilizaCustoDaUltimaPesquisa.Valor == "S" && dataPesquisa.HasValue)
            {
                var somaProdutos = CalcularCustoUltimaPesquisa(numPed, numOrd, dataPesquisa.Value, fixUltPesDois, fixUltPesqDoisNf);
                if (somaProdutos > 0)
                {
                    custoDaVenda = somaProdutos;
                }
            }

            // Example: pending total 1200, valorSubsTributaria 200 and cost 800 give (1000 / 800 -
            // 1) * 100 = 25.00. A zero cost gives 0.
            markup = custoDaVenda == 0 ? 0 : Math.Round(((totalMercadoriasPendente - valorSubsTributaria) / custoDaVenda - 1) * 100, 2);

            // This is the margin over the net sale, and it is not rounded. With the same numbers,
            // (800 / 1000 - 1) * -100 = 20. Any zero denominator yields 0.
            decimal somaDoValorProjetado = totalMercadoriasPendente == 0 || custoDaVenda == 0 || totalMercadoriasPendente - valorSubsTributaria == 0 
                ? 0 
                : (custoDaVenda / (totalMercadoriasPendente - valorSubsTributaria) - 1) * -100;

            return (custoDaVenda, markup, totalMercadoriasPendente, valorSubsTributaria, somaDoValorProjetado, valFrete);
        }

        /// <summary>
        /// Sums Quant * DescRate over the order's ItemCliCad rows. GROUP BY NumPed returns at most
        /// one row, and no rows gives 0.
        /// </summary>
        private decimal CalcularDescontoNoItem(int numPed)
        {
            string sql = $@"
            SELECT SUM(Quant * DescRate) AS Desconto
            FROM ItemCliCad
            WHERE NumPed = {numPed}
            GROUP BY NumPed";

            var resultado = ExecutarSQL.DictAsObject(sql, dbContext)
                .Select(row => new { Desconto = GetDecimalValue(row, "Desconto") })
                .FirstOrDefault();

            return resultado?.Desconto ?? 0;
        }

        /// <summary>
        /// Rebuilds the cost of the order or invoice items using the latest research price on or
        /// before dataPesquisa. It picks the list by the same 0/7 rule as the caller. An empty list
        /// returns 0, so the caller keeps its cost.
        /// </summary>
        private decimal CalcularCustoUltimaPesquisa(int numPed, int numOrd, DateTime dataPesquisa, List<ObjetoFixUltPesqDois> fixUltPesDois, List<ObjetoFixUltPesqDoisNf> fixUltPesqDoisNf)
        {
            List<(string CodPro, decimal Quant, decimal PrecoComp)> produtos;

            if (!new[] { 0, 7 }.Contains(numPed))
            {
                produtos = fixUltPesDois.Where(x => x.NumPed == numPed)
                    .Select(x => (x.CodPro, x.Quant, x.PrecoComp))
                    .ToList();
            }
            else
            {
                produtos = fixUltPesqDoisNf.Where(x => x.NumOrd == numOrd)
                    .Select(x => (x.CodPro, x.Quant, x.PrecoComp))
                    .ToList();
            }

            if (!produtos.Any())
                return 0;

            // Duplicate product codes are removed for the IN list. The sum below still walks every
            // item row.
            var listaCodPro = produtos.Select(x => x.CodPro).Distinct().ToList();

            // For each product, ROW_NUMBER keeps the newest Pesquisa row (CriadoEm, then OID as
            // tie-break) whose supplier matches the product's CodFor and is dated no later than
            // dataPesquisa.
            string sql = $@"
            SELECT CodigoExterno, ValorCusto
            FROM (SELECT PE.OID, PE.CriadoEm, PE.CodigoExterno, PE.ValorCusto,
                    ROW_NUMBER() OVER (PARTITION BY PE.CodigoExterno ORDER BY PE.CriadoEm DESC, PE.OID DESC) AS Ordem
                FROM Pesquisa PE
                 JOIN ProdutoCad PR on PE.CodigoExterno = PR.CodPro 
                WHERE {SqlHelper.ToSqlWhereIn("PR.CodPro", listaCodPro)}
                AND PE.rFornecedor = PR.CodFor 
                AND PE.CriadoEm <= {SqlHelper.FormatarDataSql(dataPesquisa)}) X
            WHERE Ordem = 1";

            // Partitioning by CodigoExterno leaves one row per code, so ToDictionary gets distinct
            // keys.
            var dictValores =
                ExecutarSQL.DictAsObject(sql, dbContext)
                    .ToDictionary(
                        row => GetStringValue(row, "CodigoExterno"),
                        row => GetDecimalValue(row, "ValorCusto")
                    );

            decimal somaProdutos = 0;
            foreach (var prod in produtos)
            {
                // A missing or zero research price falls back to the item's own PrecoComp. For
                // example, research 12 for 3 units adds 36, and a missing price with PrecoComp 10
                // adds 30.
                var valor = dictValores.GetValueOrDefault(prod.CodPro, 0);
                if (valor == 0)
                {
                    valor = prod.PrecoComp;
                }
                somaProdutos += prod.Quant * valor;
            }

            return somaProdutos;
        }

        /// <summary>
        /// valorDiferencial only acts as a switch: any nonzero value prefers ValNfChe and sends
        /// notes through ProcessarVendaViaRevenda.
        /// </summary>
        public void GravarDevolucoes(decimal valorDiferencial, List<ArquivoTemporario> listaArquivoTemporario)
        {
            // Base filter: updated notes (Atualiz 1) that are not cancelled and whose Tpo starts
            // with '6'.
            var condicoesDevolucao = new List<string>
            {
                "NF.Atualiz = 1",
                "NF.DtCancel IS NULL",
                "LEFT(NF.Tpo, 1) = '6'"
            };

            // Each report filter is added only when defined. Both date bounds apply to DtCheg.
            if (FiltroDefinido(Filiais))
                condicoesDevolucao.Add(Filiais.ToSqlWhere("NF.Filial"));

            if (FiltroDefinido(DataInicial))
                condicoesDevolucao.Add(DataInicial.ToSqlWhere("NF.DtCheg"));

            if (FiltroDefinido(DataFinal))
                condicoesDevolucao.Add(DataFinal.ToSqlWhere("NF.DtCheg"));

            if (FiltroDefinido(Tpos))
                condicoesDevolucao.Add(Tpos.ToSqlWhere("NF.TPO"));

            if (FiltroDefinido(Vendedores))
                condicoesDevolucao.Add(Vendedores.ToSqlWhere("NF.CODVEND"));

            var condicoesSql = string.Join(" AND ", condicoesDevolucao);

            // The name columns and joins are added only when AcrescentarClienteDaNfPedido is "S".
            // The mapping below reads those columns under the same test, since otherwise they do
            // not exist.
            string sqlNfDevolucoes = $@"
            SELECT NF.ValFrete, NF.DespIncl, NF.CodVend, NF.CodFor, NF.NumOrd, NF.NumNota,
                NF.Tpo, NF.DtCheg, NF.Filial, NF.Atualiz, NF.DtCancel, NF.ValContab,
                NF.ValNfChe, NF.Desconto, NF.Serie" + 
                (AcrescentarClienteDaNfPedido.Valor == "S" ? ", P.RazaoSocial, I.Nome AS NomePessoa, F2.Nome AS NomeFilial" : "") + $@"
            FROM NfEntraCad NF" +
                (AcrescentarClienteDaNfPedido.Valor == "S" ? @"
            LEFT JOIN FilialCad F2 ON LEFT(NF.TpO,1) = '9' AND NF.FilTransf = F2.Filial
            LEFT JOIN ITEM I ON NF.CodFor = I.OID
            LEFT JOIN PESSOA P ON NF.CodFor = P.OID" : "") + $@"
            WHERE {condicoesSql}";

            var resNfDevolucoes = ExecutarSQL.DictAsObject(sqlNfDevolucoes, dbContext)
                .Select(row => new ObjetoNfEntra
                {
                    Valfrete = GetDecimalValue(row, "ValFrete"),
                    DespIncl = GetDecimalValue(row, "DespIncl"),
                    CodVend = GetStringValue(row, "CodVend"),
                    CodFor = GetIntValue(row, "CodFor"),
                    NumOrd = GetIntValue(row, "NumOrd"),
                    NumNota = GetStringValue(row, "NumNota"),
                    Tpo = GetStringValue(row, "Tpo"),
                    DtCheg = GetDateTimeValue(row, "DtCheg"),
                    Filial = GetStringValue(row, "Filial"),
                    Atualiz = GetIntValue(row, "Atualiz"),
                    DtCancel = GetDateTimeValue(row, "DtCancel"),
                    ValContab = GetDecimalValue(row, "ValContab"),
                    ValNfChe = GetDecimalValue(row, "ValNfChe"),
                    Desconto = GetDecimalValue(row, "Desconto"),
                    Serie = GetStringValue(row, "Serie"),
                    RazaoSocial = AcrescentarClienteDaNfPedido.Valor == "S" ? GetStringValue(row, "RazaoSocial") : "",
                    NomePessoa = AcrescentarClienteDaNfPedido.Valor == "S" ? GetStringValue(row, "NomePessoa") : "",
                    NomeFilial = AcrescentarClienteDaNfPedido.Valor == "S" ? GetStringValue(row, "NomeFilial") : ""
                })
                .ToList();

            foreach (var nfEntra in resNfDevolucoes)
            {
                string nomeCliente = "";
                // A Tpo starting with "9" takes the branch name from the FilTransf join. Otherwise
                // the company name is used, or the person name if that is empty. Both are trimmed
                // and cut to 40 characters.
                if (AcrescentarClienteDaNfPedido.Valor == "S")
                {
                    if (nfEntra.Tpo?.StartsWith("9") == true)
                    {
                        nomeCliente = nfEntra.NomeFilial?.Trim() ?? "";
                    }
                    else if (!string.IsNullOrEmpty(nfEntra.RazaoSocial))
                    {
                        nomeCliente = nfEntra.RazaoSocial.Trim()[..Math.Min(40, nfEntra.RazaoSocial.Trim().Length)];
                    }
                    else
                    {
                        nomeCliente = (nfEntra.NomePessoa?.Trim() ?? "")[..Math.Min(40, nfEntra.NomePessoa?.Trim().Length ?? 0)];
                    }
                }

                decimal valorContabil;
                // ValNfChe is used only when valorDiferencial is set and ValNfChe is nonzero.
                // Otherwise ValContab is used, with freight removed unless freight counts toward
                // sales.
                if (valorDiferencial != 0 && nfEntra.ValNfChe != 0)
                {
                    valorContabil = nfEntra.ValNfChe;
                }
                else
                {
                    valorContabil = ConsiderarFreteNoValorDaVenda.Valor == "S" ? nfEntra.ValContab : nfEntra.ValContab - nfEntra.Valfrete;
                }

                string codVend = nfEntra.CodVend;
                // With no seller on the note header, the distinct non-empty sellers are read from
                // the note's items.
                if (string.IsNullOrEmpty(codVend))
                {
                    string sqlVendedores = $@"
                    SELECT CodVend 
                    FROM ItNfEntCad 
                    WHERE NumOrd = {nfEntra.NumOrd} 
                    GROUP BY CodVend";

                    var codigosVendedores = ExecutarSQL.DictAsObject(sqlVendedores, dbContext)
                        .Select(row => GetStringValue(row, "CodVend"))
                        .Where(v => !string.IsNullOrEmpty(v))
                        .ToList();

                    // Several sellers: only the per-item path runs, with the flag false and no
                    // seller. GravarDev is skipped, and the NumOrd is not recorded.
                    if (codigosVendedores.Count > 1)
                    {
                        CalcularValorPorItem(false, "", nomeCliente, nfEntra, listaArquivoTemporario);
                        continue;
                    }

                    // One seller is used as is. No seller at all leaves an empty code.
                    codVend = codigosVendedores.FirstOrDefault() ?? "";

                    if (valorDiferencial != 0)
                    {
                        // This replaces whichever value was chosen above.
                        valorContabil = ProcessarVendaViaRevenda(nfEntra);
                    }

                    GravarDev(valorContabil, codVend, nfEntra.NumOrd, nfEntra.NumNota, nfEntra.Serie, nomeCliente, listaArquivoTemporario);
                    CalcularValorPorItem(true, codVend, nomeCliente, nfEntra, listaArquivoTemporario);
                    // Each NumOrd is recorded only once in numerosOrdemDevolucao.
                    if (!numerosOrdemDevolucao.Contains(nfEntra.NumOrd))
                    {
                        numerosOrdemDevolucao.Add(nfEntra.NumOrd);
                    }
                    continue;
                }

                // Header seller present: same steps as the single-seller item case.
                if (valorDiferencial != 0)
                {
                    valorContabil = ProcessarVendaViaRevenda(nfEntra);
                }

                GravarDev(valorContabil, codVend, nfEntra.NumOrd, nfEntra.NumNota, nfEntra.Serie, nomeCliente, listaArquivoTemporario);
                CalcularValorPorItem(true, codVend, nomeCliente, nfEntra, listaArquivoTemporario);
                if (!numerosOrdemDevolucao.Contains(nfEntra.NumOrd))
                {
                    numerosOrdemDevolucao.Add(nfEntra.NumOrd);
                }
            }
        }
    }
}
