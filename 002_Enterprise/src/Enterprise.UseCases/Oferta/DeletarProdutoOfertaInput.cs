using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Oferta
{
    /// <summary>
    /// Dados para excluir um produto de uma oferta (DELETE /api/Ofertas/{oid}/produtos/{Codigo}).
    /// </summary>
    public record DeletarProdutoOfertaInput
    {
        [JsonIgnore]
        public int OidOferta { get; set; }

        [JsonIgnore]
        public string CodigoProduto { get; set; }

        [JsonIgnore]
        public int? OidUsuario { get; set; }

        [JsonIgnore]
        public int OidFilialUsuario { get; set; }
    }
}
