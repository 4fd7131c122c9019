/*
 * Declares data-only records for a stock-sale ETL. Public output records nest a sale header and
 * its immutable item list inside a wrapper whose sale may be absent. Internal records carry
 * intermediate state: integration flags, a management note header and a prepared item that pairs
 * an input item with its product and derived quantities.
 */
using System.Collections.Immutable;
using Enterprise.Models;
using Enterprise.UseCases.ETL.Contratos;

namespace Enterprise.UseCases.ETL;
using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...

public record CadastrarEstoqueVendaETLOutput
{
    /// <summary>
    /// Nullable, so consumers must handle an output that holds no sale.
    /// </summary>
    public EstoqueVendaETLOutput? EstoqueVenda { get; set; }
}

public record EstoqueVendaETLOutput
{
    public int UsuarioOid { get; set; }
    public string TpoHierarquiaMascara { get; set; }

    public string CodigoFilial { get; set; }

    /// <summary>
    /// Readers cannot change the list in place, though the property itself can still be replaced.
    /// </summary>
    public ImmutableList<EstoqueVendaItemETLOutput> Itens { get; set; }
}

public record EstoqueVendaItemETLOutput
{
    public string CodigoProduto { get; set; }

    public decimal Quantidade { get; set; }

    public string Unidade { get; set; }

    /// <summary>
    /// Stock limits may be absent, unlike Quantidade and FatorVendaMinima, which always hold a
    /// decimal.
    /// </summary>
    public decimal? QuantidadeEstoqueMinimo { get; set; }

    public decimal? QuantidadeEstoqueMaximo { get; set; }

    public decimal? QuantidadeMinimaCompra { get; set; }

    public string? TipoEntrega { get; set; }

    public decimal FatorVendaMinima { get; set; }

    public decimal? PrecoUltimaCompraUnitario { get; set; }
}

internal record IntegracoesTpoEstoqueVendaETL
{
    /// <summary>
    /// These flags are nullable strings, while NotaGerencialEstoqueVendaETL keeps AtualizaEstoque
    /// and IntegraComContabilidade as bools.
    /// </summary>
    public string? AtualizaEstoque { get; set; }

    public string? IntegraComLivrosFiscais { get; set; }

    public string? IntegraComFaturamento { get; set; }

    public string? IntegraComContabilidade { get; set; }

    public string CFOP { get; set; }
}

internal record NotaGerencialEstoqueVendaETL
{
    public int NumeroOrdem { get; set; }

    public string NumeroNota { get; set; }
    public string Serie { get; set; }
    public DateTime Data { get; set; }

    public string Estado { get; set; }

    public string CFOP { get; set; }

    public bool AtualizaEstoque { get; set; }

    public bool IntegraComContabilidade { get; set; }

    public decimal ValorContabil { get; set; }
}

internal record ItemEstoqueVendaPreparadoETL
{
    /// <summary>
    /// Item and Produto may be null, and the decimal fields default to zero until set.
    /// </summary>
    public CadastrarEstoqueVendaItemETLInput? Item { get; set; }

    public Produto? Produto { get; set; }

    public decimal FatorConversao { get; set; }

    public decimal QuantidadeConvertida { get; set; }

    public decimal PrecoTotal { get; set; }
}
