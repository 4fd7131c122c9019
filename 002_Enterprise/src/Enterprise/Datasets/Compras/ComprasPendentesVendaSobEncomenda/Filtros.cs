/*
 * Record of settable filter values: lists of branches, sellers, suppliers and buyers, an optional
 * date range, and four text options.
 */
using System;

namespace Enterprise.Datasets.Compras.ComprasPendentesVendaSobEncomenda;

public record FiltrosComprasPendentesVendaSobEncomenda
{
    public string[] Filiais { get; set; }
    public string[] Vendedores { get; set; }
    public int[] Fornecedores { get; set; }
    public string[] Compradores { get; set; }

    /// <summary>
    /// Nullable, so either date bound may be left unset.
    /// </summary>
    public DateTime? DataInicial { get; set; }
    public DateTime? DataFinal { get; set; }

    /// <summary>
    /// Stored as strings; this record does not check their values.
    /// </summary>
    public string ExibirSomenteVendasComComprasNaoRealizadas { get; set; }
    public string ImprimirCustoDaUltimaCompra { get; set; }
    public string PedidosComSemReservaOuAmbos { get; set; }
    public string ImprimirDescricaoLonga { get; set; }
}
