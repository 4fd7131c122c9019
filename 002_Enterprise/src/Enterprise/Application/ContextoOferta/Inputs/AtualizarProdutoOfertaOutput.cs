/*
 * Carries the result of updating an offer product: a promotion and a promotion product, both
 * nullable.
 */
using Enterprise.Models;

namespace Enterprise.Application.ContextoOferta.Inputs;

public record class AtualizarProdutoOfertaOutput
{

    public Promocao? Promocao { get; set; } = default!;
    public ProdutoPromocao? ProdutosPromocao { get; set; } = default!;
}
