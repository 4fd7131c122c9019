/*
 * Output records for ObterMovimentoProdutoEmOferta: a wrapper list, plus one item per promotion
 * and product code carrying its summed reserved and sold quantities.
 */
namespace Enterprise.UseCases.AjustaEst.Contratos;

public record MovimentoProdutosEmOfertaOutPut
{
    public List<MovimentoProdutosEmOfertaOutPutItem> ListaMovimentoProdutosOferta { get; set; }
}

public record MovimentoProdutosEmOfertaOutPutItem
{
    public int OidPromocao { get; set; }
    public string CodigoProduto { get; set; }
    public decimal QuantidadeReservada { get; set; }
    public decimal QuantidadeVendida { get; set; }
}
