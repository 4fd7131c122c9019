/*
 * Holds stock for one product in one branch and named warehouse: quantity, entry price, strategic
 * stock, cost balance and opening balance, all as non-null decimals.
 */
#region Usings

#endregion
namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  itemEstoqueDeposito     
     */
    public class ItemDepositoEstoque
    {
        public int Id { get; set; }
        public string Deposito { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoProduto { get; set; }
        public decimal Quantidade { get; set; }
        public decimal PrecoEntrada { get; set; }
        public decimal EstoqueEstrategico { get; set; }
        public decimal SaldoCusto { get; set; }
        public decimal SaldoInicial { get; set; }
    }
}
