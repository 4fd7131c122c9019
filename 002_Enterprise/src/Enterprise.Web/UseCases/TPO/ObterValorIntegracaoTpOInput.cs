/*
 * Input for the single lookup; a TpoOid above 7 takes priority over TPO.
 */
namespace Enterprise.UseCases.TPO
{
    public record ObterValorIntegracaoTpOInput
    {
        public string TPO { get; set; }
        public int OidTpoIntegracao { get; set; }
        public int TpoOid { get; set; }
    }
}
