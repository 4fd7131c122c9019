/*
 * Conference state, with the implicit values 0, 1 and 2 in declaration order.
 */
namespace Enterprise
{
	public enum ConferenciaFinalizada
	{
		EmAberto,
		Finalizada,
		Confirmada
	}
}
