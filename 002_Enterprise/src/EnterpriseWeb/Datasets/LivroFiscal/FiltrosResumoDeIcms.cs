/*
 * Holds the immutable filter values for an ICMS summary, set through object initializers; nullable
 * annotations are on, so optional text and date filters can stay null.
 */
#nullable enable

using System;

namespace Enterprise.Datasets.LivroFiscal;

/// <summary>
/// As a record, two filter sets with equal property values compare equal.
/// </summary>
public record FiltrosResumoDeIcms
{
    public string? CodigoFilial { get; init; }

    public DateTime? DataInicial { get; init; }

    public DateTime? DataFinal { get; init; }

    public string? ImprimirNotaDeServico { get; init; }

    public string? ImprimirIpiEmOutrosIcms { get; init; }

    /// <summary>
    /// Defaults to zero when not set.
    /// </summary>
    public int UltimaPaginaImpressa { get; init; }

    public string? ConsiderarValoresDeNfConsumidor { get; init; }

    public string? QuebraDeTotalPorDia { get; init; }

    public int Modelo { get; init; }

    public string? DeduzirValorDeStDeOutrasDeIcms { get; init; }

    public DateTime? DataInicialChegada { get; init; }

    public DateTime? DataFinalChegada { get; init; }
}
