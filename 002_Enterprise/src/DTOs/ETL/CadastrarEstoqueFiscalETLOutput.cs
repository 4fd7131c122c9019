/*
 * Data-only records nest one output object holding an optional stock entry, keyed by user, branch
 * code, year and month, with product lines carrying fiscal quantity and average unit cost.
 */
using System.Collections.Immutable;

namespace Enterprise.UseCases.ETL;

public record CadastrarEstoqueFiscalETLOutput
{
    public EstoqueFiscalETLOutput? EstoqueFiscal { get; set; }
}

public record EstoqueFiscalETLOutput
{
    public int UsuarioOid { get; set; }

    public string? CodigoFilial { get; set; }

    public int Ano { get; set; }

    public int Mes { get; set; }

    /// <summary>
    /// Null and an empty list are different states here, and record equality compares this list by
    /// reference, not by its items.
    /// </summary>
    public ImmutableList<EstoqueFiscalItemETLOutput>? Produtos { get; set; }
}

public record EstoqueFiscalItemETLOutput
{
    public string? CodigoProduto { get; set; }

    public decimal QuantidadeFiscal { get; set; }

    public decimal CustoMedioUnitario { get; set; }
}
