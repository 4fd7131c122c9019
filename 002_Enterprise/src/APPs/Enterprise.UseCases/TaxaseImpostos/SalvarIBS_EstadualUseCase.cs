/*
 * Two records carry one state IBS rate entry into and out of a save operation, each holding a UF,
 * two percentages, a validity period and update details.
 */
namespace Enterprise.UseCases.TaxaseImpostos;

public record SalvarIBS_EstadualInput
{
    /// <summary>
    /// Nullable here, while the output's Id is a plain int that always holds a value.
    /// </summary>
    public int? Id { get; set; }
    public string UF { get; set; }
    public decimal PercentualIBS { get; set; }
    public decimal PercentualVariacaoAliqReferencia { get; set; }
    public DateTime DataInicioVigencia { get; set; }
    public DateTime DataFimVigencia { get; set; }
    public DateTime? AtualizadoEm { get; set; }
    public int? AtualizadoPor { get; set; }
}

public record SalvarIBS_EstadualOutput
{
    public int Id { get; set; }
    public string UF { get; set; }
    public decimal PercentualIBS { get; set; }
    public decimal PercentualVariacaoAliqReferencia { get; set; }
    public DateTime DataInicioVigencia { get; set; }
    public DateTime DataFimVigencia { get; set; }
    public DateTime? AtualizadoEm { get; set; }
    /// <summary>
    /// The input's single AtualizadoPor appears here as AtualizadoPorOid, next to an optional
    /// AtualizadoPorNome.
    /// </summary>
    public int? AtualizadoPorOid { get; set; }
    public string? AtualizadoPorNome { get; set; }
}
