/*
 * One integration value as text, keyed by its TpOIntegracaoOid.
 */
namespace Enterprise.UseCases.TPO
{
    public record ValorIntegracaoTpOOutput
    {
        public string Valor { get; set; }
        public int TpOIntegracaoOid { get; set; }
    }
}
