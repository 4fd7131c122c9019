/*
 * Declares three int-backed enumerations whose members carry explicit integer codes, with analyzer
 * rule IDE0040 suppressed until the matching restore at the end.
 */
#pragma warning disable IDE0040
namespace Enterprise
{
	/// <summary>
	/// The codes are sparse and unordered, so an int cast to this type only names a member when it
	/// equals one of these four codes exactly.
	/// </summary>
	public enum ClassificacaoTipoDeDocumentoFinanceiro : int
	{
		DocumentoDeOrigemAPagar = 2472,
		DocumentoDeOrigemAReceber = 2473,
		NotaDeCreditoDebitoContaReceber = 15933,
		NotaDeCreditoDebitoContaPagar = 26785,
	}
	
	/// <summary>
	/// Codes run contiguously from 1 to 22 with no zero member, so
	/// default(CodigoInconsistenciaCiap) is 0 and matches no name.
	/// </summary>
	public enum CodigoInconsistenciaCiap : int
	{
		CodigoNaoPreenchido = 1,
		CodigoTextoPadraoNaoPreenchido = 2,
		DescricaoNaoPreenchido = 3,
		IdentificacaoItemNaoPreenchido = 4,
		TipoBemNaoPreenchido = 5,
		PropriedadeNaoPreenchido = 6,
		LocalFisicoNaoPreenchido = 7,
		NumeroNotaFiscalNaoPreenchido = 8,
		FornecedorNaoPreenchido = 9,
		QuantidadeNaoPreenchido = 10,
		ValorAquisicaoNaoPreenchido = 11,
		NumeroMesesAproveitamentoCreditoIcmsNaoPreenchido = 12,
		IcmsOperacoesPropriasNaoPreenchido = 13,
		PlanoContabilNaoPreenchido = 14,
		ContaContabilNaoPreenchido = 15,
		ContaContabilErroConfiguracao = 16,
		ContaGerencialNaoPreenchido = 17,
		ContaGerencialErroConfiguracao = 18,
		ContaContabilCiapCreditoNaoPreenchido = 19,
		ContaContabilCiapCreditoErroConfiguracao = 20,
		ContaContabilCiapDebitoNaoPreenchido = 21,
		ContaContabilCiapDebitoErroConfiguracao = 22,
	}
	
	public enum CodigoMotivoRejeicaoCustoMedio : int
	{
		/// <summary>
		/// The only negative code here, and there is no zero member, so the default value of this
		/// enum is also unnamed.
		/// </summary>
		ForaPeriodoContabil = -1,
		EntradaSemFatorConversao = 1,
		EntradaValorIcmsNegativo = 2,
		DevolucaoVendaSemCustoNotaOriginal = 3,
		DevolucaoCompraSemCustoNotaOriginal = 4,
		EntradaComPrecoZerado = 5,
		EntradaSemProcessamentoPisCofins = 6,
		NotaNaoDetectadaProcessadaRotinaCalculo = 7,
		SaidaQuantidadeAcimaSaldo = 8,
		SaidaProdutoSemCusto = 9,
		DevolucaoCompraQuantidadeDevolvidaMaiorSaldo = 10,
		EntradaManutencaoCustoCorrenteZerado = 11,
		EntradaNotaSaldoAnteriorNegativo = 12,
	}
}
#pragma warning restore IDE0040
