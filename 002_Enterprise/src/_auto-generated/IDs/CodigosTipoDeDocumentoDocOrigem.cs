/*
 * Declares one int-backed enumeration of fixed codes; NotaDeCredito here is 15931, one below the
 * same-named CodigosTipoCompromisso member.
 */
#pragma warning disable IDE0040
namespace Enterprise
{
	public enum CodigosTipoDeDocumentoDocOrigem : int
	{
		Fatura = 11669,
		NotaFiscal = 11829,
		FechamentoDeCaixa = 19772,
		NFDevolucao = 8022,
		NFTransferencia = 2419,
		NotaDeCredito = 15931,
		NotaDeDebito = 26779,
		NotaFiscalTrade = 16178,
		TransacaoCartao = 36919,
	}
}
#pragma warning restore IDE0040
