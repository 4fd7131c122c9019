/*
 * Carries the identifiers for removing a payment form from an offer; every property is marked
 * JsonIgnore, so none is bound from or written to a JSON body and the caller must set each one.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Oferta
{
    public record DeletarFormaPagamentoOfertaInput
    {
        [JsonIgnore]
        public int OidOferta { get; set; }

        [JsonIgnore]
        public int OidFormaPagamento { get; set; }

        [JsonIgnore]
        public int? OidUsuario { get; set; }

        [JsonIgnore]
        public int? OidFilialUsuario { get; set; }
    }
}
