/*
 * Wraps the product rows that ObterProdutosTintometrico returns in a success result.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Tintometrico
{
    public record ProdutoTintometricoOutput
    {
        public List<ProdutoTintometricoOutputItem> DadosProduto { get; set; } = null!;

    }
}
