/*
 * Output records for a listing: a list of items, each identified by a branch code string, an order
 * number and an item number.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Pedido;

public record ListarFiliaisFaturarItensPedidoOutput
{
    public List<ListarFiliaisFaturarItemPedidoOutput> Itens { get; set; }
}

public record ListarFiliaisFaturarItemPedidoOutput
{
    public string CodigoFilial { get; set; }
    public int NumeroPedido { get; set; }
    public int Item { get; set; }
}
