/*
 * Input for deleting a client's cashback; both ids are excluded from JSON and set by the caller.
 */
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Cashback
{
    public record DeletarCashbackInput
    {
        [JsonIgnore()]
        public int OidCliente { get; set; }
        [JsonIgnore()]
        public int? OidUsuario { get; set; }
    }
}
