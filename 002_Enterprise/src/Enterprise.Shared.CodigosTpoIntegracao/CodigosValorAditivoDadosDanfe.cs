/*
 * Named numeric codes for DANFE data options, each with an explicitly set value.
 */
namespace Enterprise
{
    public enum CodigosValorAditivoDadosDanfe
    {
        ExcluiQuadroIss = 33601,
        ExcluiQuadroFormaPagar = 33602,
        TotalDeIcms = 34572,
		ExcluiFormaPagamento = 34720,
	}
}
