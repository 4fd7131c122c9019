/*
 * One entry in the paged search result. It holds branch, operation type, invoice number, series,
 * order number, issue date and value, and the customer's identity, address and contact data as
 * flat strings. It also carries the supply branch with its cross-docking code, the carrier's CNPJ
 * and name, and the item list. Every property is settable and none is validated here.
 */
using System.Diagnostics.CodeAnalysis;
using Enterprise.UseCases.Pessoa.Contratos;

namespace Enterprise.UseCases.NotasFiscaisSaida;

[ExcludeFromCodeCoverage]
public record BuscarNotasSaidasCrossDockingParaEnviarWMSOutput()
{
    public int OidFilial { get; set; }
    public string TipoOperacao { get; set; }
    public string NumeroNota { get; set; }
    public string Serie { get; set; }
    public int NumeroOrdem { get; set; }
    public DateTime DataEmissao { get; set; }
    public decimal Valor { get; set; }
    public string CPFCNPJCliente { get; set; }
    public string NomeCliente { get; set; }
    public string RuaCliente { get; set; }
    public string CepCliente { get; set; }
    public string BairroCliente { get; set; }
    public string MunicipioCliente { get; set; }
    public string NumeroCliente { get; set; }
    public string ComplementoCliente { get; set; }
    public string InscricaoEstadualCliente { get; set; }
    public string TelefoneCliente { get; set; }
    public string ContatoCliente { get; set; }
    public string InscricaoSuframaCliente { get; set; }
    public string FilialAbastecimento { get; set; }
    public string FilialAbastecimentoCodigoCrossDocking { get; set; }
    public string CnpjTransportadora { get; set; }
    public string NomeTransportadora { get; set; }
    /// <summary>
    /// No initializer, so the list stays null until whoever builds the output sets it.
    /// </summary>
    public List<ItensNota> ListaDeItens { get; set; }
};
