/*
 * Pairs the parsed "message" field of the send response with the raw response text, so both can be
 * kept.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.ProcessamentoNeoCredit.Contratos;

public record EnvioProcessamentoNeocreditOutput
{
    public RetornoEnvioProcessamentoNeocredit Retorno { get; set; }
    public string JsonRetorno { get; set; }
}

public class RetornoEnvioProcessamentoNeocredit
{
    [JsonProperty(PropertyName = "message")]
    public string Mensagem { get; set; }
}
