/*
 * Holds the model entity that the use case produces.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.LogCatalogoPadrao;

public record CadastrarLogCatalogoPadraoOutput
{
    /// <summary>
    /// Fully qualified because LogCatalogoPadrao alone would resolve to the enclosing namespace.
    /// </summary>
    public Enterprise.Models.LogCatalogoPadrao Log { get; set; }
}
