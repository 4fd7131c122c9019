/*
 * Input for updating an offer product's price, quantity, discount and wholesale values. Each of
 * these values is nullable, so one missing from the JSON stays null.
 */
using System.Text.Json.Serialization;

namespace Enterprise.Application.ContextoOferta.Inputs;

public record class AtualizarProdutoOfertaInput
{
    /// <summary>
    /// System.Text.Json ignores these identifiers, so a request body cannot set them. They keep 0
    /// or null until code assigns them.
    /// </summary>
    [JsonIgnore]
    public int OidUsuario { get; set; }
    
    [JsonIgnore]
    public int OidOferta { get; set; }
    
    [JsonIgnore]
    public int OidFilialUsuario { get; set; }
    
    [JsonIgnore]
    public string CodigoProduto { get; set; } = default!;
    public decimal? PrecoOferta { get; set; }
    public decimal? QuantidadeOfertada { get; set; }
    public bool? PermiteDesconto { get; set; }
    public decimal? PercentualDesconto { get; set; }
    public decimal? QuantidadeAtacado { get; set; }
    public decimal? PrecoAtacado { get; set; }
    public decimal? PercentualDescontoAtacado { get; set; }
}
