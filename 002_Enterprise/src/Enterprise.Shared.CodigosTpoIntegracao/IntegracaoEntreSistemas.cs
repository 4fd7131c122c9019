namespace Enterprise
{
	/// <summary>
	/// Inteface com os esquemas de integração
	/// </summary>
	public enum IntegracaoEntreSistemas
	{
		/// <summary>
		/// Grupo de tipos de integração
		/// </summary>
		TiposDeIntegracao = 38601,

		/// <summary>
		/// Grupo de tipos de operações de integração
		/// </summary>
		OperacoesDeIntegracao = 38602,

		/// <summary>
		/// Grupo de tipos de situação de integração
		/// </summary>
		SituacaoDeIntegracao = 38603
	}
}
