/*
 * Newtonsoft.Json binding for a processing-return payload: document, order identifier, report URL
 * and a nested result block, with snake_case JSON names mapped onto the C# properties.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.ProcessamentoNeoCredit.Contratos;

public record ProcessarRetornoNeocreditInput
{
    [JsonProperty(PropertyName = "documento")]
    public string Documento { get; set; }

    [JsonProperty(PropertyName = "identificador_pedido")]
    public string NumeroPedido { get; set; }

    [JsonProperty(PropertyName = "url")]
    public string UrlRelatoriosNeocredit { get; set; }

    [JsonProperty(PropertyName = "resultado")]
    public ResultadoProcessamentoNeocredit Resultado { get; set; }

}
/// <summary>
/// The nested "resultado" object; every field is kept as text except valor_aprovado, which binds to
/// a non-nullable decimal.
/// </summary>
public record ResultadoProcessamentoNeocredit
{
    [JsonProperty(PropertyName = "merito")]
    public string Merito { get; set; }

    [JsonProperty(PropertyName = "status")]
    public string Status { get; set; }

    [JsonProperty(PropertyName = "demerito")]
    public string Demerito { get; set; }

    [JsonProperty(PropertyName = "total_pontos")]
    public string TotalPontos { get; set; }

    [JsonProperty(PropertyName = "valor_aprovado")]
    public decimal ValorAprovado { get; set; }

    [JsonProperty(PropertyName = "mensagem")]
    public string Mensagem { get; set; }
}
