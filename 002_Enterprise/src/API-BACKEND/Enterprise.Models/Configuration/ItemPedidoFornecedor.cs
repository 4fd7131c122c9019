/*
 * Plain property bag for one item of a supplier order, with no logic of its own. NumeroItem is a
 * string here while NumeroPedido is an int, so matching against models that key items by an int
 * needs a conversion. Quantidade is the only nullable number: every other decimal reads zero when
 * unset, so only a missing quantity can be told apart from zero.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ItemPedidoFornecedor
    {
        public decimal AliquotaIPI { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoProduto { get; set; }
        public DateTime DataPedido { get; set; }
        public DateTime DataPrevisaoRecebimento { get; set; }
        public decimal DescontoUnitario { get; set; }
        public string DigitoVerificador { get; set; }
        public decimal FatorConversao { get; set; }
        public string NumeroItem { get; set; }
        public int NumeroPedido { get; set; }
        public decimal PercentualSubstituicaoTributaria { get; set; }
        public decimal Preco { get; set; }
        public decimal PrecoBase { get; set; }
        public decimal PrecoCusto { get; set; }
        public decimal PrecoLista { get; set; }
        public decimal PrecoUnitarioFinal { get; set; }
        public decimal? Quantidade { get; set; }
        public decimal QuantidadeRecebida { get; set; }
        public string Unidade { get; set; }
        public decimal ValorIPI { get; set; }
        public decimal ValorSubstituicaoTributaria { get; set; }
        public decimal ValorTributacaoAntecipada { get; set; }
    }
}
