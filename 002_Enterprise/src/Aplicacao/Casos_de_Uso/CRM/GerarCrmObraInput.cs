/*
 * Input for GerarCrmObra; Newtonsoft.Json skips UsuarioOid, so it must be assigned in code.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.CRM
{
    public record GerarCrmObraInput
    {
        public int IdObra { get; set; }
        [JsonIgnore]
        public int UsuarioOid { get; set; }
    }
}
