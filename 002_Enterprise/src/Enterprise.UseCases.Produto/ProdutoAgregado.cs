/*
 * Generic response envelope holding an error flag, the payload in Data and an optional user-facing
 * error message.
 */
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Produto
{
 public class Resposta<T>
{
    public bool HasError { get; set; }

    public T Data { get; set; }
    public RespostaError? Error { get; set; }
}

public class RespostaError
{
    public string? UserMessage { get; set; }
}
}
