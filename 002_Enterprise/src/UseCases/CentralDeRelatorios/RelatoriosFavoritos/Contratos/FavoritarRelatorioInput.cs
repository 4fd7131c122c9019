/*
 * Immutable input record carrying a single init-only OidUsuario value.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.RelatoriosFavoritos.Contratos;
public record FavoritarRelatorioInput
{
    public int OidUsuario { get; init; }
}
