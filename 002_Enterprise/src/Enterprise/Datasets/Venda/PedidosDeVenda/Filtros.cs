/*
 * Raw filter input for the sales order reports. Every field is optional. The dataset casts its
 * filter object to this record, then validates it and wraps each field in a typed filter.
 */
namespace Enterprise.Datasets.Venda.PedidosDeVenda;

public record FiltrosPedidosDeVenda
{
    public string[]? Filiais { get; set; }

    public int[]? Clientes { get; set; }

    public string[]? Vendedores { get; set; }

    public DateTime? DataInicialPedido { get; set; }

    public DateTime? DataFinalPedido { get; set; }

    public string[]? SituacoesPedido { get; set; }

    public string? ImprimirDescricaoLonga { get; set; }
}
