namespace Enterprise
{
	/// <summary>
	/// ATUALIZACAO is 0, so an unset value reads as an update rather than an insert or a delete.
	/// </summary>
	public enum Operacao
	{
		/// <summary>
		/// Operação de atualização. Indica geralmente que a forma de atualizar o sistema de integração é regravá-la.
		/// </summary>
		ATUALIZACAO = 0,

		/// <summary>
		/// Operação de inclusão. Indica que deve-se inserir uma linha ou conjunto de dados no sistema de integração.
		/// </summary>
		INCLUSAO = 1,

		/// <summary>
		/// Operação de exclusão. Indica geralmente que a forma como deve ser processada é através de exclusão de dados.
		/// </summary>
		EXCLUSAO = 2
	}
}
