/*
 * Declares one int-backed enumeration of fixed codes, suppressing analyzer rule IDE0040 for its
 * body.
 */
#pragma warning disable IDE0040
namespace Enterprise
{
	public enum CodigosTipoCompromisso : int
	{
		/// <summary>
		/// 15932 differs from the NotaDeCredito member of CodigosTipoDeDocumentoDocOrigem (15931),
		/// so same-named members cannot be swapped by cast.
		/// </summary>
		NotaDeCredito = 15932,
		Duplicata = 11828,
		Adiantamento = 23669,
		Carne = 21519,
		CartoDeCredito = 16200,
		ChequeDeTerceiros = 30566,
		Financeira = 17752,
		FinanceiraCarne = 26572,
		FinanceiraCheque = 26578,
		AdministradoraCartao = 17763,
		AntecipacaoCapitalTerceiro = 40380,
		AntecipacaoCapitalProprio = 40379,
		ConciliacaoAguardandoConfirmacao = 36909,
		ConciliacaoDeCartaoAguardandoCancelamento = 37787,
	}
}
#pragma warning restore IDE0040
