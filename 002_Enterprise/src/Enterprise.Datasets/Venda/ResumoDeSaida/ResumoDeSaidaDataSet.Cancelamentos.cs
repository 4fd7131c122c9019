/*
 * Adds cancelled sale items to the per-seller rows of the outgoing-sales summary.
 * CalcularCancelamentos runs a filtered query over cancelled order items. For each item it gets
 * the order's goods total from CalcularTotalMercadoriasPedido to prorate freight and order
 * discount, and the taxed value from CalcularValorCancelamento. It adds the result to a matching
 * ArquivoTemporario in the caller's list, creating one when none matches. For sales dated before
 * the start filter, cost moves from ValorCusto to CustoEstornadoCancelamento before the row's
 * markup and margin are recomputed.
 */
using Enterprise;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Datasets.Venda.ResumoDeSaida;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Enterprise.Datasets.Venda.ResumoDeSaida
{
    public partial class ResumoDeSaidaDataSet : Dataset<ResumoDeSaidaDataSet>
    {
        /// <summary>
        /// Works on the passed list in place: matching rows already in it are updated and new rows
        /// are appended, so cancellations land on rows built earlier with the same key.
        /// </summary>
        public void CalcularCancelamentos(List<ArquivoTemporario> listaArquivoTemporario)
        {
            bool consideraST = ConsiderarValorDeSt.Valor == "S";
            bool consideraIPI = ConsiderarValorDeIpi.Valor == "S";
            // Any value other than "A", including an empty one, selects synthetic mode, which
            // groups by seller only.
            bool isSintetico = this.AnaliticoOuSintetico.Valor != "A";

            List<string> listaClausula = new List<string>();
            // The date filters apply to the cancellation date, not the sale date, which is fetched
            // separately as DtVen.
            if (FiltroDefinido(DataInicial))
            {
                listaClausula.Add(DataInicial.ToSqlWhere("IC.datacancelamento"));
            }
            if (FiltroDefinido(DataFinal))
            {
                listaClausula.Add(DataFinal.ToSqlWhere("IC.datacancelamento"));
            };
            // These fixed clauses are always added, so whereCanceladas is never empty and the
            // WHERE stays valid with no optional filter set.
            listaClausula.Add("PE.SitVen IN ('2','3')");
            listaClausula.Add("IT.SitFat IN (2)");
            listaClausula.Add("PE.TPO LIKE '2%'");
            listaClausula.Add("IT.NUMPEDFILIAL = 0");
            listaClausula.Add("IT.PRECO > 0");
            if (FiltroDefinido(Filiais))
            {
                listaClausula.Add(Filiais.ToSqlWhere("PE.filial"));
            }
            if (FiltroDefinido(Vendedores))
            {
                listaClausula.Add(Vendedores.ToSqlWhere("PE.CodVend"));
            }

            string whereCanceladas = string.Join(" AND ", listaClausula);

            // Query ajustada com JOIN na ITEMCLICOMPLEMENTO para obter o ValorSubstituicaoTributaria e que a quantidade seja considerada
            string sql = $@"
            SELECT IT.NumPed, PE.CodVend, IT.CodPro,
                (IT.PrecoComp * IT.Quant) AS ValCusto,
                IT.PrecoComp, IT.Preco, IT.Quant, PE.Desconto,
                PE.FreteOrc AS ValFrete, IT.ValorIpi, 
                ISNULL(IC.ValorSubsTributaria, CAST(0 AS NUMERIC(15,2))) AS ValorSubsTributaria,
                (SELECT MIN(VD.DtVen) FROM VendassCad VD WHERE VD.NumPed = PE.NumPed AND VD.Filial = PE.Filial) AS DtVen{(AcrescentarClienteDaNfPedido.Valor == "S" ? ", P.RazaoSocial, I.Nome AS NomePessoa" : "")}
            FROM ItemCliCad IT 
            JOIN PediCliCad PE ON (PE.Filial = IT.Filial AND PE.NumPed = IT.NumPed) 
            LEFT JOIN ItemCliComplemento IC ON (PE.NumPed = IC.NumPed AND IT.Item = IC.rItem){(AcrescentarClienteDaNfPedido.Valor == "S" ? @"
            LEFT JOIN ITEM I ON PE.CodClie = I.OID 
            LEFT JOIN PESSOA P ON PE.CodClie = P.OID" : "")}
            WHERE {whereCanceladas}
            AND PE.NumPed IN (SELECT NumPed FROM VendassCad WHERE NumPed = PE.numped AND filial = PE.filial)";

            // The name fields are empty strings when the client option is off, because those
            // columns are then not selected.
            var resultado = ExecutarSQL.DictAsObject(sql, dbContext).Select(row => new
            {
                NumPed = GetIntValue(row, "NumPed"),
                CodVend = GetStringValue(row, "CodVend"),
                CodPro = GetStringValue(row, "CodPro"),
                ValCusto = GetDecimalValue(row, "ValCusto"),
                PrecoComp = GetDecimalValue(row, "PrecoComp"),
                Preco = GetDecimalValue(row, "Preco"),
                Quant = GetDecimalValue(row, "Quant"),
                Desconto = GetDecimalValue(row, "Desconto"),
                ValFrete = GetDecimalValue(row, "ValFrete"),
                ValorIpi = GetDecimalValue(row, "ValorIpi"),
                ValorSubsTributaria = GetDecimalValue(row, "ValorSubsTributaria"),
                DtVen = GetDateTimeValue(row, "DtVen"),
                NomeCliente = AcrescentarClienteDaNfPedido.Valor == "S" ? GetStringValue(row, "RazaoSocial") : "",
                NomePessoa = AcrescentarClienteDaNfPedido.Valor == "S" ? GetStringValue(row, "NomePessoa") : ""
            }).ToList();

            foreach (var item in resultado)
            {
                decimal totalMercadoriasPedido = CalcularTotalMercadoriasPedido(item.NumPed);

                decimal valorFreteCancelado = 0;
                if (ConsiderarFreteNoValorDaVenda.Valor == "S" && totalMercadoriasPedido > 0)
                {
                    // This is the item's share of the order's goods value; the *100 and /100
                    // cancel out. Example: Preco 10, Quant 3 and an order total of 120 give 0.25,
                    // so freight of 40 yields 10.00.
                    decimal proporcao = item.Preco * item.Quant * 100 / totalMercadoriasPedido / 100;
                    valorFreteCancelado = Math.Round((item.ValFrete * proporcao), 2);
                }

                decimal valorCanceladoComImposto = CalcularValorCancelamento(item, valorFreteCancelado, consideraIPI, consideraST);

                // Aplica desconto do pedido, se existir
                decimal valorDescontoPedido = 0;
                // The discount is prorated the same way as freight, but it applies whether or not
                // freight is considered.
                if (totalMercadoriasPedido > 0)
                {
                    decimal proporcaoDesconto = item.Preco * item.Quant * 100 / totalMercadoriasPedido / 100;
                    valorDescontoPedido = Math.Round((item.Desconto * proporcaoDesconto), 2);
                }
                // Rounding is away from zero, so 12.345 becomes 12.35.
                decimal valorCanceladoSemImposto = Math.Round(valorCanceladoComImposto - valorDescontoPedido, 2, MidpointRounding.AwayFromZero);

                // Busca informações do vendedor
                ObjetoVendedor vendedor = ObterVendedorPorCodigo(item.CodVend);
                // Items with an empty seller code are grouped under "SVEND". The lookup above uses
                // the raw code, and a null result falls back to the generic name.
                string codigoVendedor = string.IsNullOrEmpty(item.CodVend) ? "SVEND" : item.CodVend;
                string nomeVendedor = vendedor?.Nome ?? "Vendas sem Vendedor definido.";

                ArquivoTemporario? registro = null;
                // In synthetic mode the key is the seller alone; in analytic mode it is the seller
                // and the order. The first match is used.
                if (isSintetico)
                {
                    registro = listaArquivoTemporario.FirstOrDefault(r =>
                        r.Codigo == codigoVendedor);
                }
                else
                {
                    registro = listaArquivoTemporario.FirstOrDefault(r =>
                        r.Codigo == codigoVendedor &&
                        r.NumeroPedido == item.NumPed);
                }

                if (registro == null)
                {
                    // The last argument is true in analytic mode.
                    registro = CriarRegistroCancelamento(codigoVendedor, nomeVendedor, item, !isSintetico);
                    listaArquivoTemporario.Add(registro);
                }

                registro.ValorCancelado += valorCanceladoSemImposto;

                // Quando a venda foi emitida em período anterior ao filtrado,
                // o custo não deve ser considerado no markup/margem do período atual.
                if (VendaAnteriorAoPeriodo(item.DtVen))
                {
                    // The cost is taken out of ValorCusto but tracked separately, so
                    // CustoParaMarkup can add it back.
                    registro.ValorCusto -= item.ValCusto;
                    registro.CustoEstornadoCancelamento += item.ValCusto;
                }

                RecalcularMarkupMargemBruta(registro);
            }
        }

        /// <summary>
        /// Restores the cost removed for cancellations of earlier-period sales by summing
        /// ValorCusto and CustoEstornadoCancelamento.
        /// </summary>
        private decimal CustoParaMarkup(ArquivoTemporario registro)
        {
            return registro.ValorCusto + registro.CustoEstornadoCancelamento;
        }

        /// <summary>
        /// Returns false when there is no start-date filter or the sale date is null. It compares
        /// calendar dates only, so a sale on the start day does not count as earlier.
        /// </summary>
        private bool VendaAnteriorAoPeriodo(DateTime? dataVenda)
        {
            return FiltroDefinido(DataInicial) &&
                   dataVenda.HasValue &&
                   dataVenda.Value.Date < DataInicial.Valor.Value.Date;
        }

        /// <summary>
        /// Sums Quant times Preco over the ItemCliCad rows with this order number. A total of 0
        /// makes the caller skip the freight and discount shares.
        /// </summary>
        private decimal CalcularTotalMercadoriasPedido(int numPed)
        {
            string sqlTotal = $@"
            SELECT SUM(IT.Quant * IT.Preco) AS TotalMercadorias 
            FROM ItemCliCad IT 
            WHERE IT.NumPed = {numPed}";

            decimal total = ExecutarSQL.DictAsObject(sqlTotal, dbContext)
                .Select(row => GetDecimalValue(row, "TotalMercadorias"))
                .FirstOrDefault();

            return total;
        }

        /// <summary>
        /// item is the anonymous row from CalcularCancelamentos, read through dynamic. The base is
        /// price times quantity plus prorated freight, and IPI and ST are added according to the
        /// flags. Example: 10×3 + 10 freight, with IPI 2 and ST 1 and both flags on, gives 43.
        /// </summary>
        private decimal CalcularValorCancelamento(dynamic item, decimal valorFrete, bool consideraIPI, bool consideraST)
        {
            decimal valor = item.Preco * item.Quant + valorFrete;

            if (consideraIPI && consideraST)
                return valor + item.ValorIpi + item.ValorSubsTributaria;

            if (consideraIPI)
                return valor + item.ValorIpi;

            if (consideraST)
                return valor + item.ValorSubsTributaria;

            return valor;
        }
    }
}
