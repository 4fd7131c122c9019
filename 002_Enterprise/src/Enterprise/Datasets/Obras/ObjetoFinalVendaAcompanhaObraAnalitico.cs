/*
 * Declares a record that holds one row for a report: values for a whole order (Filial, Data,
 * NumeroPedido, Vendedor, Cliente, Obra, TotalPedido) sit beside values for one of its items
 * (Item, Produto, quantities and prices).
 */
using Enterprise.DB;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Internal;

namespace Enterprise.Datasets.Obras;

/// <summary>
/// As a record, two instances are equal only when every property matches, including the internal
/// ones.
/// </summary>
public record ObjetoFinalVendaAcompanhaObraAnalitico
{
    public string Filial { get; set; }
    /// <summary>
    /// Nullable, so code that reads or sorts rows must handle a missing Data.
    /// </summary>
    public DateTime? Data { get; set; }
    public int NumeroPedido { get; set; }
    public string Vendedor { get; set; }
    public string Cliente { get; set; }
    public string Obra { get; set; }
    public decimal TotalPedido { get; set; }
    public int Item { get; set; }
    public string CodigoProduto { get; set; }
    public string Produto { get; set; }
    public decimal Quantidade { get; set; }
    public decimal PrecoTabela { get; set; }
    public decimal PrecoVenda { get; set; }
    public decimal Despesas { get; set; }
    public decimal Desconto { get; set; }
    public decimal PrecoTotal { get; set; }
    public string Grupo1 { get; set; }
    public string Grupo1Descricao { get; set; }
    public int IdObra { get; set; }

    /// <summary>
    /// Internal, so these ids are visible only inside this assembly.
    /// </summary>
    internal int OidFilial { get; set; }
    internal int OidVendedor { get; set; }
}
