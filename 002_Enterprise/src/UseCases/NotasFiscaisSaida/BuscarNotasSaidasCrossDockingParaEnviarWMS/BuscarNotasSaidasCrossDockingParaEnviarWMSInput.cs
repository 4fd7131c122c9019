/*
 * Search filter: an integration id plus paging values, which Executar defaults when they are not
 * positive.
 */
using System.Diagnostics.CodeAnalysis;

namespace Enterprise.UseCases.NotasFiscaisSaida;

[ExcludeFromCodeCoverage]
public record BuscarNotasSaidasCrossDockingParaEnviarWMSInput()
{
    public int OidIntegracao { get; set; }
    public int TamanhoPagina { get; set; }
    public int NumeroPagina { get; set; }
};
