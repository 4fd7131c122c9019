/*
 * Settable data shape with codes, an id, a name and two variation-type strings, where both
 * catalogue fields are nullable.
 */
namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    /// <summary>
    /// As a record, two instances with equal property values compare equal, unlike the class-based
    /// outputs.
    /// </summary>
    public record ProdutoECommerceDaVariacaoOutput
    {
        public int Codigo { get; set; }
        public int? CodigoCatalogo { get; set; }
        public int? OidStatusCatalogo { get; set; }
        public int Id { get; set; }
        public string Nome { get; set; }
        public string TipoVariacao1 { get; set; }
        public string TipoVariacao2 { get; set; }
    };
}
