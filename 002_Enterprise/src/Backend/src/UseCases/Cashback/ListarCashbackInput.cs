/*
 * Filters and paging for the cashback listing. Every field is optional, and a null value takes the
 * behaviour coded in ListarCashback; the DefaultValue attributes do not assign values.
 */
using System.ComponentModel;

namespace Enterprise.UseCases.Cashback
{
    public record ListarCashbackInput
    {
        public string? CNPJCPF { get; set; }
        public int? OidCliente { get; set; }

        /// <summary>
        /// In the query, null behaves like true and keeps only positive balances.
        /// </summary>
        [DefaultValue("true")]
        public bool? TemSaldo { get; set; }

        [DefaultValue("false")]
        public bool? ValidadeVencida { get; set; }


        public int? NumeroPedido { get; set; }
        public int? NumeroOrdemVenda { get; set; }
        public int? NumeroOrdemDevolucao { get; set; }

        /// <summary>
        /// Must be true whenever any of the three operation identifiers above is set.
        /// </summary>
        [DefaultValue("false")]
        public bool? ExibirDetalhe { get; set; }


        public int? TamanhoPagina { get; set; }
        public int? NumeroPagina { get; set; }
    }
}
