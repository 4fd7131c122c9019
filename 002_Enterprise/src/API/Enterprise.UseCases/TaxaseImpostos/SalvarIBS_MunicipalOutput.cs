/*
 * Flat result for a municipal IBS rate entry: the municipality, its percentages, the validity
 * window, and when and by whom it was last updated.
 */
namespace Enterprise.UseCases.TaxaseImpostos;

public record SalvarIBS_MunicipalOutput
{
    public int Id { get; set; }

    public int MunicipioOid { get; set; }

    public string MunicipioNome { get; set; } = null!;

    public decimal PercentualIBS { get; set; }

    public decimal PercentualVariacaoAliqReferencia { get; set; }

    public DateTime DataInicioVigencia { get; set; }

    public DateTime DataFimVigencia { get; set; }

    public DateTime? AtualizadoEm { get; set; }

    public int? AtualizadoPorOid { get; set; }

    public string AtualizadoPorNome { get; set; } = null!;
}
