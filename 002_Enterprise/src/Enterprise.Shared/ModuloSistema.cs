/*
 * System module ids; the explicit values skip 6, so 6 names no member.
 */
namespace Enterprise
{
	public enum ModuloSistema
	{
		Checkout = 1,
		ECF = 2,
		CheckoutWeb = 3,
		OrcamentoVendas = 4,
		TradeWindows = 5,
		SistemaDeUsuarios = 7
	}
}
