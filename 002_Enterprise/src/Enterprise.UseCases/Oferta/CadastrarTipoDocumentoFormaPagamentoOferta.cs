/*
 * Carries the request for attaching document types to an offer's payment method; the ids marked
 * JsonIgnore are not read from the JSON body, so the caller must set them.
 */
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Oferta
{
    public record CadastrarTipoDocumentoFormaPagamentoOfertaInput
    {
        [JsonIgnore]
        public int OidOferta { get; set; }
        [JsonIgnore]
        public int? OidUsuario { get; set; }
        [JsonIgnore]
        public int? OidFilialUsuario { get; set; }
        [JsonIgnore]
        public int OidFormaDePagamento { get; set; }

        public List<string> TiposDeDocumento { get; set; }
        public bool AplicarTaxaPadrao { get; set; }
    }
}
