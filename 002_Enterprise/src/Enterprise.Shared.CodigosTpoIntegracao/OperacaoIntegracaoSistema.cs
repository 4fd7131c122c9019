namespace Enterprise
{
	/// <summary>
	/// Enumração das operações de integração
	/// </summary>
	public enum OperacaoIntegracaoSistema
	{
		/// <summary>
		/// Cadasto unidade medida
		/// </summary>
		CadastroUnidadeMedida = 38605,

		/// <summary>
		/// Cadastro unidade carga
		/// </summary>
		CadastroUnidadeCarga = 38606,

		/// <summary>
		/// Cadastro unidade acondicionamento
		/// </summary>
		CadastroUnidadeAcondicionamento = 38607,

		/// <summary>
		/// Cadastro tipo estoque
		/// </summary>
		CadastroTipoEstoque = 38608,

		/// <summary>
		/// Cadastro de tipo de estoque do dopositante
		/// </summary>
		CadastroTipoEstoqueDepositante = 38609,

		/// <summary>
		/// Cadastro clase do produto
		/// </summary>
		CadastroClasseProduto = 38610,

		/// <summary>
		/// Cadastro produto
		/// </summary>
		CadastroProduto = 38611,

		/// <summary>
		/// Cadastro embalagem
		/// </summary>
		CadastroEmbalagem = 38612,

		/// <summary>
		/// Cadastro motivo de acerto de estoque
		/// </summary>
		CadastroMotivoAcertoEstoque = 38613,

		/// <summary>
		/// Registro batimento saldo
		/// </summary>
		RegistroBatimentoSaldo = 38614,

		/// <summary>
		/// Registro de inventário
		/// </summary>
		RegistroInventario = 38615,

		/// <summary>
		/// Registro de documento de entrada
		/// </summary>
		RegistroDocumentoEntrada = 38616,

		/// <summary>
		/// Processo de confirmação de entrada
		/// </summary>
		ProcessoConfirmacaoEntrada = 38617,

		/// <summary>
		/// Cancelamento pedido venda/e
		/// </summary>
		CancelamentoPedido = 38658,

		/// <summary>
		/// Cancelamento pedido nota Fiscal Saida
		/// </summary>
		CancelamentoNotaFiscalSaida = 40596,

		/// <summary>
		/// Baixa de saldo
		/// </summary>
		BaixaSaldo = 38657,

		/// <summary>
		/// Retorno ERP de nota de venda/e
		/// </summary>
		RetornoNotaVenda = 38656,

		/// <summary>
		/// Confirmação da separação de nota saída
		/// </summary>
		ConfirmacaoSeparacaoNotaSaida = 38655,

		/// <summary>
		/// Confirmação de separação de pedido de venda
		/// </summary>
		ConfirmacaoSeparacaoPedidoVenda = 38654,

		/// <summary>
		/// Confirmação de separação de nota de saída
		/// </summary>
		ConferenciaNotaSaida = 38653,

		/// <summary>
		/// Conferência do pedido de venda
		/// </summary>
		ConferenciaPedidoVenda = 38652,

		/// <summary>
		/// Conferência de entrada
		/// </summary>
		ConferenciaEntrada = 38650,

		/// <summary>
		/// Exclusão documento de entrada
		/// </summary>
		ExclusaoDocumentoEntrada = 40295
	}
}
