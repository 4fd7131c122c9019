/*
 * Describes the JSON request body for a credit analysis, serialized with Newtonsoft, with each
 * property mapped to a snake_case key.
 */
using Newtonsoft.Json;

namespace Enterprise.UseCases.ProcessamentoNeoCredit.Contratos;

/// <summary>
/// Root of the request; each entry in the list is written under the "solicitacao" key, so one
/// request can carry several orders.
/// </summary>
public record EnvioNeocreditInput
{
    [JsonProperty(PropertyName = "solicitacao")]
    public List<DadosNeocreditInput> Dados { get; set; }
}

/// <summary>
/// One analysis request for one customer document and one order.
/// </summary>
public record DadosNeocreditInput
{
    [JsonProperty(PropertyName = "tipo_cliente")]
    public string TipoCliente { get; set; }

    [JsonProperty(PropertyName = "documento")]
    public string Documento { get; set; }

    [JsonProperty(PropertyName = "cliente_novo")]
    public bool ClienteNovo { get; set; }

    [JsonProperty(PropertyName = "pedido_bloqueado")]
    public bool PedidoBloqueado { get; set; }

    /// <summary>
    /// The order number goes out as "identificador_pedido", so the key differs from the property
    /// name.
    /// </summary>
    [JsonProperty(PropertyName = "identificador_pedido")]
    public string NumeroPedido { get; set; }

    /// <summary>
    /// The service calls back to this URL with the result; the headers below go along with that
    /// callback.
    /// </summary>
    [JsonProperty(PropertyName = "callback_url")]
    public string UrlCallbackWebHook { get; set; }

    [JsonProperty(PropertyName = "callback_custom_headers")]
    public CustomHeadersCallbackWebHook HeadersWebHook { get; set; }

    [JsonProperty(PropertyName = "dados")]
    public DadosAnaliseNeocredit Dados { get; set; }
}

/// <summary>
/// Financial history of the customer. Every field may be null, and with Newtonsoft's default
/// settings a null is written as an explicit JSON null rather than left out.
/// </summary>
public class DadosAnaliseNeocredit
{
    [JsonProperty(PropertyName = "renda")]
    public decimal? Renda { get; set; }

    [JsonProperty(PropertyName = "outras_rendas")]
    public decimal? OutrasRendas { get; set; }

    [JsonProperty(PropertyName = "profissao")]
    public string? Profissao { get; set; }

    /// <summary>
    /// Dates are plain strings, so their format is whatever the caller puts here.
    /// </summary>
    [JsonProperty(PropertyName = "data_inicio_trabalho")]
    public string? DataInicioTrabalho { get; set; }

    [JsonProperty(PropertyName = "referencia_comercial")]
    public string? ReferenciaComercial { get; set; }

    [JsonProperty(PropertyName = "data_primeira_compra")]
    public string? DataPrimeiraCompra { get; set; }

    [JsonProperty(PropertyName = "valor_medio_compra")]
    public decimal? ValorMedioCompra { get; set; }

    [JsonProperty(PropertyName = "valor_total_compras_prazo")]
    public decimal? ValorTotalComprasPrazo { get; set; }

    [JsonProperty(PropertyName = "total_a_vencer")]
    public decimal? TotalAVencer { get; set; }

    [JsonProperty(PropertyName = "limite_credito")]
    public decimal? LimiteCredito { get; set; }

    [JsonProperty(PropertyName = "numero_compras_a_prazo")]
    public int? NumeroComprasAPrazo { get; set; }

    [JsonProperty(PropertyName = "numero_pagamentos_atrasado")]
    public int? NumeroPagamentosAtrasados { get; set; }

    [JsonProperty(PropertyName = "media_atraso")]
    public decimal? MediaAtraso { get; set; }
}

/// <summary>
/// No JsonProperty attribute, so the key is serialized as "Authorization", the property name.
/// </summary>
public class CustomHeadersCallbackWebHook
{
    public string Authorization { get; set; }
}
