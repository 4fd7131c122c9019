namespace Enterprise
{
	/// <summary>
	///Operação realizada na integração do E-commerce
	/// </summary>
	public enum OperacaoIntegracaoECommerce
	{
		/// <summary>
		/// The explicit values 0 to 6 follow declaration order.
		/// </summary>
		A = 0,
		FAT = 1,
		VAL = 2,
		ENT = 3,
		CON = 4,
		IMP = 5,
		I = 6
	}

	/// <summary>
	/// Objeto (Tipo) utilizado na integração do E-commerce
	/// </summary>
	public enum ObjetoIntegracaoECommerce
	{
		/// <summary>
		/// Values are implicit in listed order, so add new objects last to keep existing numbers.
		/// </summary>
		CONSULTA_LISTA_PEDIDOS,
		ENTREGAPEDIDO,
		ESTOQUE,
		PEDIDOSITE,
		PRECO_PRODUTO,
		PRECO_SKU,
		PRODUTO,
		SKU,
		STATUSPEDIDO,
		TABELA_PRECO,
		VARIACAO_PRINCIPAL,
		MARCA,
		CATEGORIA,
		SUBCATEGORIA,
		DEPARTAMENTO
	}
}
