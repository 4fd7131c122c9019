namespace Enterprise.UseCases.Roteiro
{
	/// <summary>
	/// As a record, two outputs are equal only when all six properties match. OidCidade and
	/// OidBairro are zero when unset.
	/// </summary>
	public record RoteiroOutput
	{
		/// <summary>
		/// Código do roteiro.
		/// </summary>
		public string Codigo { get; set; }

		/// <summary>
		/// Descrição do roteiro, caso seja informado será utilizado no lugar do 'Bairro'.
		/// </summary>
		public string Descricao { get; set; }

		/// <summary>
		/// Código da cidade associada ao LocalRoteiro.
		/// </summary>
		public int OidCidade { get; set; }

		/// <summary>
		/// Nome da cidade associada ao LocalRoteiro.
		/// </summary>
		public string Cidade { get; set; }

		/// <summary>
		/// Código do bairro associado ao LocalRoteiro.
		/// </summary>
		public int OidBairro { get; set; }

		/// <summary>
		/// Nome do bairro associado ao LocalRoteiro.
		/// </summary>
		public string Bairro { get; set; }
	}
}
