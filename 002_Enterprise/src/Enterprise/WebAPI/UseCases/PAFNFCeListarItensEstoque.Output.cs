/*
 * Result shape for the stock listing. PAFNFCeListarItensEstoque fills ItensEstoque with one row
 * per product and never leaves a text field null. QuantidadeEstoque holds the absolute quantity
 * while MensuraEstoque carries its sign.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.OperadorCaixa
{
    public record PAFNFCeListarItensEstoqueOutput
    {
        public List<ItensEstoqueOutput> ItensEstoque { get; set; }
    }

    public record ItensEstoqueOutput
    {
        public string? CodigoProduto { get; set; }
        public string? CodigoCEST { get; set; }
        public string? CodigoNCM { get; set; }
        public string? DescricaoProduto { get; set; }
        public string? UnidadeProduto { get; set; }
        public string? MensuraEstoque { get; set; }
        public decimal QuantidadeEstoque { get; set; }

    }

}
