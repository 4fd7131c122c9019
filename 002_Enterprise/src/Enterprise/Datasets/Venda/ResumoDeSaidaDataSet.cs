/*
 * Holds shared helpers and row shapes for ResumoDeSaidaDataSet. The nested classes carry projected
 * sales and entry note, order, product, seller and cost values. PrepararNomeCliente picks a
 * customer display name according to the AnaliticoOuSintetico filter, and IntervaloDeDatas checks
 * a cancellation date against the DataInicial and DataFinal filters. The static getters read
 * values from untyped dictionary rows, turning a missing key or a null value into a neutral
 * default before conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Models;

namespace Enterprise.Datasets.Venda.ResumoDeSaida
{
    public partial class ResumoDeSaidaDataSet : Dataset<ResumoDeSaidaDataSet>
    {
        /// <summary>
        /// Produces a name only when AnaliticoOuSintetico is set to "A"; every other case returns
        /// the empty string set up below. A tpo beginning with '9' takes the trimmed branch name.
        /// Otherwise the trimmed razaoSocial is used and cut to 40 characters, falling back to the
        /// trimmed nomePessoa under the same limit.
        /// </summary>
        public string PrepararNomeCliente(string nomeFilial, string razaoSocial, string tpo, string nomePessoa)
        {
            string nomeCliente = string.Empty;

            // An unset filter, or any value other than "A", skips all branches, so the caller
            // receives "".
            if (AnaliticoOuSintetico.FiltroPreenchido())
            {
                if (AnaliticoOuSintetico.Valor == "A")
                {
                    // The emptiness test comes first because calling StartsWith on a null tpo
                    // would throw.
                    if (!string.IsNullOrEmpty(tpo) && tpo.StartsWith('9'))
                        nomeCliente = nomeFilial?.Trim() ?? "";
                    else
                    {
                        // Trimming before the emptiness test makes a whitespace-only razaoSocial
                        // fall through to nomePessoa.
                        razaoSocial = razaoSocial?.Trim();
                        if (!string.IsNullOrEmpty(razaoSocial))
                            nomeCliente = razaoSocial.Substring(0, Math.Min(40, razaoSocial.Length));
                        else
                        {
                            nomePessoa = nomePessoa?.Trim() ?? "";
                            // Math.Min keeps Substring inside bounds. A 12-character name is
                            // returned whole, and a 55-character name keeps its first 40
                            // characters. A null nomePessoa has already become "", so the result
                            // is "".
                            nomeCliente = nomePessoa.Substring(0, Math.Min(40, nomePessoa.Length));
                        }
                    }
                }
            }

            return nomeCliente;
        }

        public class CustoDevolucao
        {
            public string? CodVend { get; set; }
            public int NumOrd { get; set; }
            public decimal Custo { get; set; }
        }

        public sealed class ObjetoFixUltPesqDoisNf
        {
            public decimal PrecoComp { get; set; }
            public string CodPro { get; set; }
            public decimal Quant { get; set; }
            public DateTime? DtEmis { get; set; }
            public int NumOrd { get; set; }
        }

        public sealed class ObjetoFixDadoProduto
        {
            public int NumOrd { get; set; }
            public decimal PrecoComp { get; set; }
            public decimal Quant { get; set; }
            public decimal Preco { get; set; }
            public decimal Desconto { get; set; }
            public string SitVen { get; set; }
        }

        public sealed class ObjetoFixUltPesqTres
        {
            public int NumPed { get; set; }
            public DateTime? DtPedido { get; set; }
        }

        public sealed class ObjetoFixUltPesqDois
        {
            public int NumPed { get; set; }
            public decimal PrecoComp { get; set; }
            public string CodPro { get; set; }
            public decimal Quant { get; set; }
        }

        public sealed class ObjetoFixDadosPedido
        {
            public int NumPed { get; set; }
            public string Codpro { get; set; }
            public decimal PrecoComp { get; set; }
            public decimal Preco { get; set; }
            public decimal Quant { get; set; }
            public decimal Desconto { get; set; }
            public decimal ValFrete { get; set; }
            public decimal ValIpi { get; set; }
            public decimal ValorSubsTributaria { get; set; }
            public string SitVen { get; set; }
            public int SitFat { get; set; }
            public DateTime? DataCancelamento { get; set; }
        }

        public sealed class ObjetoFixTotalMercadoriasPedido
        {
            public int NumPed { get; set; }
            public decimal Quant { get; set; }
            public decimal Preco { get; set; }
            public decimal ValorSubsTributaria { get; set; }
        }

        public sealed class ObjetoVendedor
        {
            public string CodVend { get; set; }
            public string? Nome { get; set; }
            public string? CodGer { get; set; }
            public int AreaVend { get; set; }
            public string? TipoComi { get; set; }
            public string? Perccomid { get; set; }
        }

        public sealed class SaidaTemporaria
        {
            public int NumeroPedido { get; set; }
            public int NumeroOrdem { get; set; }
        }

        public sealed class ArquivoTemporario
        {
            public string? Codigo { get; set; }
            public string? Descricao { get; set; }
            public string? NomeCliente { get; set; }
            public decimal ValorContabil { get; set; }
            public decimal ValorEntrada { get; set; }
            public decimal ValorDesconto { get; set; }
            public decimal ValorComissao { get; set; }
            public decimal ValorDescontoAC { get; set; }
            public decimal Devolucao { get; set; }
            public int AreaVenda { get; set; }
            public string? CodigoGerente { get; set; }
            public decimal ComissaoDev { get; set; }
            public int CodigoCliente { get; set; }
            public string? NumeroNota { get; set; }
            public string? Serie { get; set; }
            public int NumeroPedido { get; set; }
            public int NumeroOrdem { get; set; }
            public decimal ValorCusto { get; set; }
            public decimal Markup { get; set; }
            public decimal ValorPrecoVendido { get; set; }
            public decimal ValorMargemBruta { get; set; }
            public decimal ValorCancelado { get; set; }
            public decimal CustoEstornadoCancelamento { get; set; }
            public decimal ChaveValores { get; set; }
            public int CodigoUnico { get; set; }
        }

        public class ObjetoNfSai
        {
            public string CodVend { get; set; }
            public decimal ValContab { get; set; }
            public decimal ValNfChe { get; set; }
            public decimal ValEntrad { get; set; }
            public decimal Desconto { get; set; }
            public decimal Comissao { get; set; }
            public decimal ValFrete { get; set; }
            public decimal OutrasDespesasInclusas { get; set; }
            public decimal ValSeguro { get; set; }
            public string NumNota { get; set; }
            public int NumOrd { get; set; }
            public int NumPed { get; set; }
            public string Serie { get; set; }
            public string Tpo { get; set; }
            public string RazaoSocial { get; set; }
            public string NomePessoa { get; set; }
            public string NomeFilial { get; set; }
        }

        public class ObjetoNfEntra
        {
            public decimal Valfrete { get; set; }
            public decimal DespIncl { get; set; }
            public string CodVend { get; set; }
            public int CodFor { get; set; }
            public int NumOrd { get; set; }
            public string NumNota { get; set; }
            public string Tpo { get; set; }
            public DateTime? DtCheg { get; set; }
            public string Filial { get; set; }
            public int Atualiz { get; set; }
            public DateTime? DtCancel { get; set; }
            public decimal ValContab { get; set; }
            public decimal ValNfChe { get; set; }
            public decimal Desconto { get; set; }
            public string Serie { get; set; }
            public string RazaoSocial { get; set; }
            public string NomePessoa { get; set; }
            public string NomeFilial { get; set; }
        }

        /// <summary>
        /// Inherits every ObjetoNfSai property and adds none, so both classes hold rows of the same
        /// shape.
        /// </summary>
        public class ObjetoVendas : ObjetoNfSai
        {
        }

        /// <summary>
        /// Finds the Filial whose Oid equals ParametrosImutaveis.OidFilial and returns its
        /// CodigoFilial. When no Filial matches, FirstOrDefault yields null.
        /// </summary>
        private string ObterFilialPadrao(EnterpriseDBContext dbContext)
        {
            string filialPadrao = dbContext.Filiais
                .Where(p => p.Oid == ParametrosImutaveis.OidFilial)
                .Select(p => p.CodigoFilial)
                .FirstOrDefault();

            return filialPadrao;
        }

        private bool IntervaloDeDatas(DateTime? dataCancelamento)
        {
            // A missing cancellation date counts as outside the range, so such rows never pass
            // this check.
            if (dataCancelamento is null)
            {
                return false;
            }

            // A filter that is not defined counts as satisfied, so only the bounds that are set
            // restrict the date.
            bool inicio = FiltroDefinido(DataInicial) ? dataCancelamento >= DataInicial.Valor : true;
            // The final bound is moved to the last tick of the DataFinal day. A final date at
            // midnight becomes 23:59:59.9999999 of the same day, so a cancellation at 18:00 that
            // day is still included.
            bool fim = FiltroDefinido(DataFinal) ? dataCancelamento <= DataFinal.Valor?.AddDays(1).AddTicks(-1) : true;

            return inicio && fim;
        }

        /// <summary>
        /// Turns a one-letter ordering code into its display label. Any other input, including
        /// null, matches only the discard pattern and returns "INVÁLIDO".
        /// </summary>
        public static string GetOrdemAfabeticaValorLiquidoOuCodigoVendedor(string filtroOrdem)
        {
            return filtroOrdem switch
            {
                "A" => "Alfabética",
                "V" => "Valor Líquido",
                "C" => "Código Vendedor",
                _ => "INVÁLIDO",
            };
        }

        /// <summary>
        /// A missing key or a null value gives 0. Any other value goes through Convert.ToDecimal,
        /// which throws for values it cannot convert, such as non-numeric text.
        /// </summary>
        private static decimal GetDecimalValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToDecimal(row[key]);
        }

        /// <summary>
        /// A missing key or a null value gives ""; any other value is converted with ToString and
        /// trimmed of surrounding whitespace.
        /// </summary>
        private static string GetStringValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return "";
            return row[key].ToString().Trim();
        }

        /// <summary>
        /// Convert.ToInt32 rounds fractional numbers to the nearest even integer, so 2.5 becomes 2
        /// and 3.5 becomes 4; a missing key or null gives 0.
        /// </summary>
        private static int GetIntValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return 0;
            return Convert.ToInt32(row[key]);
        }

        /// <summary>
        /// Returns null rather than DateTime.MinValue for a missing key or value, so callers can
        /// tell an absent date apart from a real one, for example in IntervaloDeDatas.
        /// </summary>
        private static DateTime? GetDateTimeValue(Dictionary<string, object> row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
                return null;
            return Convert.ToDateTime(row[key]);
        }
    }
}
