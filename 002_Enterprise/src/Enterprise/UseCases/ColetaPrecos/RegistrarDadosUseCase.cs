/*
 * Two records with settable properties carry values in and out; only the input's Quantidade may be
 * null.
 */
namespace Enterprise.UseCases.ColetaPrecos;

public record RegistroDadosInput
{
    public int DetalheColetaOid { get; set; }
    public decimal? Quantidade { get; set; }
    public decimal PrecoUnitario { get; set; }
    public int PrazoEntregaEmDias { get; set; }
}

public record DetalheColetaOutput
{
    public int DetalheColetaOid { get; set; }
    /// <summary>
    /// Unlike the input, this Quantidade cannot be null, so it reads as zero when unset.
    /// </summary>
    public decimal Quantidade { get; set; }
}
