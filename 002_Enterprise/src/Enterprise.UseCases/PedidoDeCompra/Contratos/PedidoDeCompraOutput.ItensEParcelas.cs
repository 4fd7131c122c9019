/*
 * Output shapes for a purchase order's items, their composition entries, the supplier installments
 * and the cash-flow forecasts, filled by the AutoMapper profile from matching models. An item
 * holds a list of compositions, and an installment holds one forecast. Items and compositions are
 * records, so two instances with equal property values compare equal. Installments and forecasts
 * are classes, so they compare by reference.
 */
using System;
using System.Collections.Immutable;

namespace Enterprise.UseCases.PedidoDeCompra.Contratos;

public record ItemPedidoFornecedorOutput
{
    public string NumeroItem { get; set; }
    public decimal PercentualSubstituicaoTributaria { get; set; }
    public decimal ValorTributacaoAntecipada { get; set; }
    public decimal ValorSubstituicaoTributaria { get; set; }
    public decimal DescontoUnitario { get; set; }
    public decimal PrecoUnitarioFinal { get; set; }
    public decimal PrecoCusto { get; set; }
    public decimal AliquotaIPI { get; set; }
    public decimal ValorIPI { get; set; }
    public decimal PrecoLista { get; set; }
    public decimal PrecoBase { get; set; }
    public decimal Preco { get; set; }
    public decimal FatorConversao { get; set; }
    public string Unidade { get; set; }
    /// <summary>
    /// Nullable, so an item mapped with no quantity keeps null rather than zero.
    /// </summary>
    public decimal? Quantidade { get; set; }
    public string DigitoVerificador { get; set; }
    public string CodigoProduto { get; set; }
    public string CodigoFilial { get; set; }
    public int NumeroPedido { get; set; }
    public DateTime? DataPrevisaoRecebimento { get; set; }
    public DateTime? DataPedido { get; set; }
    /// <summary>
    /// The property is settable, but the list it holds cannot be changed in place, so callers must
    /// replace the whole list to change it.
    /// </summary>
    public ImmutableList<ComposicaoOutput> Composicoes { get; set; }
}

public record ComposicaoOutput
{
    public int Oid { get; set; }
    public int OidPesquisa { get; set; }
    public string NomePesquisaDePreco { get; set; }
    public int OidTipoPesquisa { get; set; }
    public int OidDetalheOrdem { get; set; }
    public int OidFornecedorColeta { get; set; }
    public int OidTipoCalculo { get; set; }
    /// <summary>
    /// Nullable, like NumeroPedido below, so a composition may carry no order number.
    /// </summary>
    public int? NumeroOrdem { get; set; }
    public string Item { get; set; }
    public int? NumeroPedido { get; set; }
    public string CodigoProduto { get; set; }
    public decimal Valor { get; set; }
}

public class ParcelasFornecedorOutput
{
    public int TipoParcela { get; set; }
    public decimal ValorPrevisao { get; set; }
    public DateTime DataPrevisao { get; set; }
    public string TPO { get; set; }
    public string CodigoFilial { get; set; }
    public int NumeroPedido { get; set; }
    public int NumeroParcela { get; set; }
    public int? NumeroOrdem { get; set; }
    /// <summary>
    /// Holds a single nested forecast, mapped through the PrevisaoFluxo map, rather than a list.
    /// </summary>
    public PrevisaoFluxoOutput PrevisaoFluxo { get; set; }
}

public class PrevisaoFluxoOutput
{
    public int Oid { get; set; }
    public int OidFilial { get; set; }
    public int OidTitulo1 { get; set; }
    public int OidTitulo2 { get; set; }
    public int OidTitulo3 { get; set; }
    public DateTime Data { get; set; }
    public decimal Valor { get; set; }
}
