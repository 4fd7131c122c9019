/*
 * Output record with a single Resultado flag, false unless a caller sets it.
 */
namespace Enterprise.UseCases.Tributacao
{
    public record GerarDadosTributosNotaFiscalSaidaOutput
    {
        public bool Resultado { get; set; } = false;
    }
}
