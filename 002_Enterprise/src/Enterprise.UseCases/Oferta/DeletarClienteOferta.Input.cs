/*
 * Carries the identifiers for removing a client from an offer; every property is excluded from
 * JSON serialization, so callers fill them in code rather than from a request body.
 */
using System.Text.Json.Serialization;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;

namespace Enterprise.UseCases.Oferta
{
    public record DeletarClienteOfertaInput()
    {
        [JsonIgnore]
        public int OidOferta { get; set; }
        [JsonIgnore]
        public int OidCliente { get; set; }
        [JsonIgnore]
        public int? OidUsuario { get; set; }
        [JsonIgnore]
        public int? OidFilialUsuario { get; set; }
    }
}
