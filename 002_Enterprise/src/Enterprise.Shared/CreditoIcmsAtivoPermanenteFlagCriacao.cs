/*
 * How an ICMS permanent-asset credit was created: 0 is manual, 1 is automatic.
 */
namespace Enterprise
{
	public enum CreditoIcmsAtivoPermanenteFlagCriacao
	{
		Manual = 0,
		Automatico = 1
	}
}
