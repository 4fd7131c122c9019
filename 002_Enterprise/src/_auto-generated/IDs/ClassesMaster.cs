/*
 * Declares one int-backed enumeration of fixed codes, suppressing analyzer rule IDE0040 for its
 * body.
 */
#pragma warning disable IDE0040
namespace Enterprise
{
	public enum CodigosAditivo : int
	{
		/// <summary>
		/// Same value as CodigosDadoAdicional.CodigoParaIntegracaoExterna, but the types differ, so
		/// comparing them goes through int.
		/// </summary>
		CodigoParaIntegracaoExternaFormaPagamento = 34755,
		CodigoParaIntegracaoExternaTipoDocumentomento = 27879,
		CodigoParaIntegracaoExternaAdministradoraCartao = 27880,
		CodigoParaCaixaPadrao = 16139,
		CodigoParaFuncionarioResponsavelParaAutorizacaoDoContasPagarPorCentroDeCusto = 37537,
	}
}
#pragma warning restore IDE0040
