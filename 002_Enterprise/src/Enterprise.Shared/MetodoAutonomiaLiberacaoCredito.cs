/*
 * Credit release autonomy method as three consecutive explicit int codes.
 */
namespace Enterprise
{
	public enum MetodoAutonomiaLiberacaoCredito : int
	{
		PercentualAcrescimo = 27811,
		ValorFaixa = 27812,
		PercentualAcrescimoEValorFaixa = 27813,
	}
}
