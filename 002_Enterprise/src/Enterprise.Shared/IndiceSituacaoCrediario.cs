/*
 * Credit situation indicators with the implicit values 0, 1 and 2.
 */
namespace Enterprise
{
	public enum IndiceSituacaoCrediario
	{
		Bloqueio = 0,
		MaiorAtraso = 1,
		LimiteCredito = 2
	}
}
