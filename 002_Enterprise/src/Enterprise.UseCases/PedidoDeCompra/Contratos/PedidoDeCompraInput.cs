using System;
using System.Collections.Immutable;

namespace Enterprise.UseCases.PedidoDeCompra.Contratos {
    /// <summary>
    /// Value equality compares Itens by list reference, not by contents, so two inputs holding
    /// equal items can still differ.
    /// </summary>
    public record PedidoDeCompraInput
    {
        public string CodigoFilial { get; set; } //Opcional
        public string CodigoComprador { get; set; } //Opcional
        public int OidFornecedor { get; set; } //Obrigatório não nulo somente se estiver na mesma rotina que atera o cadastro do fornecedor
        public string TPO { get; set; } //, varchar(50)
        /// <summary>
        /// An unset value stays 0, which cannot be told apart from an explicit zero.
        /// </summary>
        public int OidCondicaoPagamento { get; set; }
        /// <summary>
        /// These dates are non-nullable; an unset one arrives as DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime DataPedido { get; set; }
        public DateTime DataPrevisaoFaturamento { get; set; }
        public DateTime DataPrevisaoEntrega { get; set; }
        public string Observacao { get; set; }
        public string Transportadora { get; set; } //na entrada será string, porém no banco de dados conta como Int e quando for busca realizar consulta para tabela de cliente e trazer o campo Codigo do causador que for igual a PJ_OID da transportadora selecionada.
        public decimal ValorFrete { get; set; } //,numeric(13,2)
        public int? UsuarioOid { get; set; } //Obrigatório não nulo somente se estiver na mesma rotina que atera o cadastro do fornecedor
        public bool? FretePorPeso { get; set; } //, Nulo
         public string FilialAbastecimento { get; set; } //Opcional
        // itens do pedido de compra
        public ImmutableList<ItensPedidoDeCompraInput> Itens { get; set; }
    }
}
