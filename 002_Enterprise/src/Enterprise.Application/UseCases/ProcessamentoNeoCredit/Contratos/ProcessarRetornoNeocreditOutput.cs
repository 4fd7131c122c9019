/*
 * Reply body that echoes the document and order identifier with a success flag, using the same
 * JSON names as the input.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.ProcessamentoNeoCredit.Contratos;
public class ProcessarRetornoNeocreditOutput
{
    [JsonProperty(PropertyName = "documento")]
    public string Documento { get; set; }

    [JsonProperty(PropertyName = "identificador_pedido")]
    public string NumeroPedido { get; set; }

    [JsonProperty(PropertyName = "sucesso")]
    public bool Sucesso { get; set; }
}
