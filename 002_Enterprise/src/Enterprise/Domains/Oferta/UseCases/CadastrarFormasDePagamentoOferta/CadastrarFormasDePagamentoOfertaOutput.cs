/*
 * Result of a successful link: the offer and the created plan rows.
 */
namespace Enterprise.UseCases.Oferta;
using Enterprise.Models;

public record CadastrarFormasDePagamentoOfertaOutput
{
    public Promocao Promocao { get; init; }
    public List<PromocaoPlanoOutput> PromocoesPlano { get; init; }
}
