using System.Net.Http;
using System.Text.Json;

namespace Enterprise.UseCases.PixAPrazo.Contratos.Api;

// Contratos da API Pix (padrão Bacen, recurso /cobv: cobrança com vencimento) usada pelo Itaú.
// Os nomes são serializados em camelCase por SerializarStringFormatoPix.

/// <summary>
/// Corpo do PUT /cobv/{txid}: cria a cobrança com vencimento.
/// </summary>
public class PixApiCobrancaComVencimentoRequest
{
    public PixCalendario Calendario { get; set; }
    public PixDevedor Devedor { get; set; }
    public PixValor Valor { get; set; }
    public string Chave { get; set; }
    public string SolicitacaoPagador { get; set; }
}

/// <summary>
/// Corpo do PATCH /cobv/{txid}: altera a cobrança (ex.: status REMOVIDA_PELO_USUARIO_RECEBEDOR).
/// </summary>
public class PixApiCancelarCobrancaComVencimentoRequest
{
    public int Revisao { get; set; }
    public string Status { get; set; }
    public string Descricao { get; set; }
}

/// <summary>
/// Cobrança com vencimento devolvida pela API (GET/PUT/PATCH /cobv/{txid}).
/// </summary>
public class PixApiCobrancaComVencimentoResponse
{
    public string Txid { get; set; }
    public int Revisao { get; set; }
    public string Status { get; set; }
    public PixCalendario Calendario { get; set; }
    public PixDevedor Devedor { get; set; }
    public PixValor Valor { get; set; }
    public string Chave { get; set; }
    public string SolicitacaoPagador { get; set; }
    public string Location { get; set; }
    public string PixCopiaECola { get; set; }
}

public class PixCalendario
{
    public string Criacao { get; set; }
    /// <summary>
    /// Data de vencimento no formato yyyy-MM-dd.
    /// </summary>
    public string DataDeVencimento { get; set; }
    public int ValidadeAposVencimento { get; set; }
}

public class PixDevedor
{
    public string Cpf { get; set; }
    public string Cnpj { get; set; }
    public string Nome { get; set; }
}

public class PixValor
{
    /// <summary>
    /// Valor com ponto decimal (ex.: "123.45").
    /// </summary>
    public string Original { get; set; }
}

/// <summary>
/// Lê a resposta HTTP da API Pix: guarda o JSON bruto e o objeto desserializado (sem diferenciar maiúsculas).
/// </summary>
public class PixApiResponseParser<T> where T : class
{
    public string RawJson { get; private set; }

    public T Dados { get; private set; }

    public PixApiResponseParser<T> ParseResponse(HttpResponseMessage response)
    {
        RawJson = response?.Content?.ReadAsStringAsync().GetAwaiter().GetResult() ?? string.Empty;
        try
        {
            Dados = string.IsNullOrWhiteSpace(RawJson)
                ? null
                : JsonSerializer.Deserialize<T>(RawJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException)
        {
            Dados = null;
        }
        return this;
    }
}
