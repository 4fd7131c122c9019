/*
 * Record with settable properties that carries the input values for the use case in this
 * namespace.
 */
namespace Enterprise.UseCases.LogCatalogoPadrao;

public record CadastrarLogCatalogoPadraoInput
{
    public int IdProduto { get; set; }
    public string CodigoProduto { get; set; }
    public int OidPlataforma { get; set; }
    public bool Variacao { get; set; }
    public string Comando { get; set; }
    public string Tipo { get; set; }
    public string Mensagem { get; set; }
    /// <summary>
    /// Unlike the other value fields, these two are nullable and may be left unset.
    /// </summary>
    public int? CodigoCatalogo { get; set; }
    public int? OidStatusCatalogo { get; set; }
}
