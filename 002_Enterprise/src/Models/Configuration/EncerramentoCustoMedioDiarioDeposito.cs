/*
 * Data class holding the stock balance of one product in one branch and deposit on a given Data.
 */
using System;

namespace Enterprise.Models
{
    public class EncerramentoCustoMedioDiarioDeposito
    {
        public int Id { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoProduto { get; set; }
        public string CodigoDeposito { get; set; }
        public DateTime? Data { get; set; }
        public decimal SaldoEstoque { get; set; }
    }
}
