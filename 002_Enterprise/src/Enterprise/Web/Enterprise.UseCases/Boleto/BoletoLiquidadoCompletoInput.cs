/*
 * Describes the shape of a JSON payload so that Newtonsoft.Json can read it into immutable
 * records. The top-level record holds a status string and a list of IntegrationData items. Each
 * item is a flat set of optional text and boolean fields that are filled by matching names.
 */
namespace Enterprise.UseCases.Boleto;

using Newtonsoft.Json;

public record BoletoLiquidadoCompletoInput()
{
    /// <summary>
    /// The attribute is needed because the JSON key has a leading underscore, which would not match
    /// the property name on its own.
    /// </summary>
    [JsonProperty("_status")]
    public string Status { get; init; } = default!;

    /// <summary>
    /// If "_dados" is missing, the `default!` initializer leaves this list null, even though its
    /// type is non-nullable, so callers must check for null.
    /// </summary>
    [JsonProperty("_dados")]
    public List<IntegrationData> Dados { get; init; } = default!;

    /// <summary>
    /// These properties have no attributes, so JSON keys bind by property name, which Newtonsoft
    /// matches case-insensitively by default.
    /// </summary>
    public record IntegrationData()
    {
        public string? IdIntegracao { get; init; } = default!;
        public string? SacadoCPFCNPJ { get; init; } = default!;
        public string? SacadoEmail { get; init; } = default!;
        public string? SacadoEnderecoNumero { get; init; } = default!;
        public string? SacadoEnderecoBairro { get; init; } = default!;
        public string? SacadoEnderecoCEP { get; init; } = default!;
        public string? SacadoEnderecoCidade { get; init; } = default!;
        public string? SacadoEnderecoComplemento { get; init; } = default!;
        public string? SacadoEnderecoLogradouro { get; init; } = default!;
        public string? SacadoEnderecoPais { get; init; } = default!;
        public string? SacadoEnderecoUF { get; init; } = default!;
        public string? SacadoNome { get; init; } = default!;
        public string? SacadoTelefone { get; init; } = default!;
        public string? TituloDataDesconto { get; init; } = default!;
        public string? TituloDataEmissao { get; init; } = default!;
        public string? TituloDataVencimento { get; init; } = default!;
        /// <summary>
        /// Dates and amounts are kept as raw strings, so a malformed value deserializes without
        /// error and fails only where a consumer parses it.
        /// </summary>
        public string? PagamentoData { get; init; } = default!;
        public string? TituloNossoNumero { get; init; } = default!;
        public string? TituloNumeroDocumento { get; init; } = default!;
        /// <summary>
        /// For booleans `default!` does nothing, and a missing key reads as false.
        /// </summary>
        public bool PagamentoRealizado { get; init; } = default!;
        public string? PagamentoValorPago { get; init; } = default!;
        public string? PagamentoValorDesconto { get; init; } = default!;
        public string? TituloValor { get; init; } = default!;
        public string? TituloValorJuros { get; init; } = default!;
        public string? TituloValorMulta { get; init; } = default!;
        public string? TituloValorMultaTaxa { get; init; } = default!;
        public string? Situacao { get; init; } = default!;
        public bool ImpressaoVisualizada { get; init; } = default!;
        public string? SacadoCelular { get; init; } = default!;
        public string? TituloLinhaDigitavel { get; init; } = default!;
        public string? TituloCodigoBarras { get; init; } = default!;
        public string? UrlBoleto { get; init; } = default!;
        public string? CedenteAgencia { get; init; } = default!;
        public string? CedenteCodigoBanco { get; init; } = default!;
        public string? CedenteConta { get; init; } = default!;
        public string? CedenteContaNumeroDV { get; init; } = default!;
        public string? CedenteCarteira { get; init; } = default!;
        public string? CedenteNumeroConvenio { get; init; } = default!;
        public bool ConvenioRegistroAutomatico { get; init; } = default!;
    }
}
