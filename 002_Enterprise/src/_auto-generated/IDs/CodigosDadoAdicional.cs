/*
 * Declares one int-backed enumeration assigning fixed integer codes to its members, with analyzer
 * rule IDE0040 suppressed until the closing restore.
 */
#pragma warning disable IDE0040
namespace Enterprise
{
	/// <summary>
	/// Member order does not follow value order, so Enum.GetValues returns these sorted by code
	/// rather than as declared; each code appears once here.
	/// </summary>
	public enum CodigosDadoAdicional : int
	{
		AreaVendaPrecoCompraFranquia = 38076,
		CodigoFilialPromocaoFranquia = 38077,
		/// <summary>
		/// Shares 34755 with CodigosAditivo.CodigoParaIntegracaoExternaFormaPagamento; the two are
		/// distinct enum types, so comparison needs int casts.
		/// </summary>
		CodigoParaIntegracaoExterna = 34755,
		InscricaoEstadualPessoaJuridica = 3009,
		InscricaoEstadualPessoaFisica = 28252,
		InscricaoSuframa = 18028,
		CPF = 9044,
		CNPJ = 9038,
		ClassificacaoUnidadeWms = 38595,
		WMS_TipoDeEstoqueDisponivel = 38599,
		Contribuinte = 17648,
		ParametroUtilizaIntegracaoAntecipa = 39982,
		ParametroExibirQuantidadeEmEstoqueNoGridDoOrcamento = 33258,
		BancoParaCreditoContaCorrente = 16983,
		AgenciaParaCreditoContaCorrente = 16984,
		ContaCorrenteParaCredito = 16985,
		OptanteSimplesNacional = 32079,
		TransportadoraVtex = 39630,
		TransportadoraTrayCorp = 38805,
		TransportadoraTrayVarejo = 39218,
		TransportadoraIderis = 39341,
		WMS_CodigoParaCrossDockingNoCD = 40917,
		CodigoEmpresaFilialNoEnterprise = 9054,
		CodigoMunicipioTecnoSpeed = 39750,
		PossuiRegimeEntregaDiferenciado = 41495,
		ImpressoraDoDanfeDoUsuario = 33324,
		ImpressoraDoDanfeSimplificadoDoUsuario = 40269,
		ImprimirCopiaNaReimpressaoDoUsuario = 37841,
		DadosDanfe = 33502,
		DadosDanfeFormaDePagar = 33572,
	}
}
#pragma warning restore IDE0040
