/*
 * Output contract for creating or updating a variation; it carries the resulting
 * SkuProdutoECommerce in Variacao.
 */
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public record CadastrarAtualizarVariacaoOutput
    {
        public SkuProdutoECommerce Variacao { get; set; }
    }
}
