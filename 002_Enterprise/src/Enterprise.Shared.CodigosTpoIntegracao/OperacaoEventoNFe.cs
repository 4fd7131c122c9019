namespace Enterprise
{
	/// <summary>
	/// Determina a operação que será realizada em um evento de NFe.
	/// </summary>
	public enum OperacaoEventoNFe
	{
		/// <summary>
		/// O evento será criado e será efetuada a transmissão para o SEFAZ.
		/// </summary>
		Envio = 1,

		/// <summary>
		/// O evento será criado, transmitido para o SEFAZ e posteriormente cancelado.
		/// </summary>
		Cancelamento = 2,

		/// <summary>
		/// O evento será excluído sem ajustes em valores.
		/// </summary>
		Exclusao = 3
	}
}
