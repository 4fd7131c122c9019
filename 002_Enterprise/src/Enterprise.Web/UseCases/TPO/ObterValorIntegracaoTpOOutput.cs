/*
 * Lookup result; Valor is empty and TpOIntegracaoOid is 0 when nothing matched.
 */
namespace Enterprise.UseCases.TPO
{
    public record ObterValorIntegracaoTpOOutput
    {
        public string Valor { get; set; }
        public int TpOIntegracaoOid { get; set; }
    }
}
