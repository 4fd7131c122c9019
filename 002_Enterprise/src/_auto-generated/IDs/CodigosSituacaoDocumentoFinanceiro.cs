/*
 * Declares an int-backed enumeration of fixed codes whose values are unordered and include no zero
 * member.
 */
#pragma warning disable IDE0040
namespace Enterprise
{
	public enum CodigosSituacaoDocumentoFinanceiro : int
	{
		Pago = 2346,
		EmAberto = 2347,
		Cancelado = 2348,
		EmPagamento = 2371,
		Efetivado = 2396,
		Lucros_e_Perdas = 2401,
		Devolvido = 2417,
		Exportado = 15473,
		PagamentoSolicitado = 30200,
	}
}
#pragma warning restore IDE0040
