namespace Enterprise.UseCases.ETL.Contratos;

using System.Collections.Generic;

/// <summary>
/// Descrição de um contrato de entrada da carga ETL (exemplo devolvido pelas rotas /api/ETL/*/contrato).
/// </summary>
public record ContratoEntradaETLOutput
{
    public string Id { get; set; }
    public string Nome { get; set; }
    public string Descricao { get; set; }
    public string Versao { get; set; }
    public int QuantidadeOidsNecessarios { get; set; }
    public List<CampoContratoETLOutput> Campos { get; set; }
    public List<string> Tags { get; set; }
    public string Origem { get; set; }
    public EndpointContratoETLOutput? Endpoint { get; set; }
}

/// <summary>
/// Campo de um contrato de entrada ETL.
/// </summary>
public record CampoContratoETLOutput
{
    public string Nome { get; set; }
    public string Tipo { get; set; }
    public bool Obrigatorio { get; set; }
    public string Descricao { get; set; }
    public object? ValorPadrao { get; set; }
    /// <summary>
    /// Id do contrato que descreve os itens do campo (ex.: PessoaEnderecoETL), quando houver.
    /// </summary>
    public string? SubContratoId { get; set; }
    public int? TamanhoMaximo { get; set; }
}

/// <summary>
/// Rota que recebe os dados de um contrato de entrada ETL.
/// </summary>
public record EndpointContratoETLOutput
{
    public string Url { get; set; }
    public string Metodo { get; set; }
    public Dictionary<string, object> Headers { get; set; }
    public Dictionary<string, object> Autenticacao { get; set; }
    public string FormatoCorpo { get; set; }
    /// <summary>
    /// Nome do envelope que embrulha o corpo, quando houver (nulo: corpo enviado diretamente).
    /// </summary>
    public string? Envelope { get; set; }
}
