/*
 * Input for linking payment forms to an offer; JSON skips the user, branch and offer ids, so the
 * caller sets them.
 */
namespace Enterprise.UseCases.Oferta;
using System.Text.Json.Serialization;

public record CadastrarFormasDePagamentoOfertaInput
{
    [JsonIgnore]
    public int OidUsuario { get; set; }
    [JsonIgnore]
    public int OidFilialUsuario { get; set; }
    [JsonIgnore]
    public int OidOferta {get;set;}
    public bool AplicaTaxaPadrao {get;set;}
    public List<int> FormasPagamento { get; init; }
}
