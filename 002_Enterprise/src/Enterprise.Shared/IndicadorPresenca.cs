namespace Enterprise
{
	/// <summary>
	/// Indicador de presença do cliente no momento da realização de uma venda.
	/// </summary>
	public enum IndicadorPresenca
	{
		/// <summary>
		/// Não se aplica (por exemplo, para a NF-e complementar ou de ajuste).
		/// </summary>
		NaoSeAplica = 0,

		/// <summary>
		/// Operação presencial.
		/// </summary>
		Presencial = 1,

		/// <summary>
		/// Operação não presencial, pela internet.
		/// </summary>
		Internet = 2,

		/// <summary>
		/// Operação não presencial, teleatendimento.
		/// </summary>
		Teleatendimento = 3,

		/// <summary>
		/// NFC-e em operação com entrega em domicílio.
		/// </summary>
		EntregaDomicilio = 4,

		/// <summary>
		/// Values run 0 to 5 and then jump to 9, so 6 to 8 match no member; NaoSeAplica is the
		/// default.
		/// </summary>
		PresencialForaEstabelecimento = 5,

		/// <summary>
		/// Operação não presencial, outros.
		/// </summary>
		NaoPresencialOutros = 9
	}
}
