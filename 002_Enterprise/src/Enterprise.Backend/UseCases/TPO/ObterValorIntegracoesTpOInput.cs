/*
 * Input naming a TpO, its Oid and the integration Oids wanted.
 */
namespace Enterprise.UseCases.TPO
{
    public record ObterValorIntegracoesTpOInput
    {
        public string TpO { get; set; }
        public int TpOOid { get; set; }
        public int[] TpOIntegracaoOid { get; set; }
    }
}
