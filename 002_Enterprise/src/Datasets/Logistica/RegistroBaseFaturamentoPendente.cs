/*
 * Carries one pending-billing order line as plain settable properties with no logic of its own;
 * Newtonsoft.Json matches JSON members to them by name, with one explicit rename.
 */
using System;
using Newtonsoft.Json;

namespace Enterprise.Datasets.Logistica;

public sealed class RegistroBaseFaturamentoPendente
{
    /// <summary>
    /// Strings stay null when the source omits them, while int and decimal members fall back to
    /// zero, so a missing value and a real zero look the same.
    /// </summary>
    public string              Tipo                 { get; set; }
    public string              Filial               { get; set; }
    public string              FilialFaturamento    { get; set; }  
    public int                 Item                 { get; set; }
    public int                 ItemRelacionado      { get; set; }
    public string              Reserva              { get; set; }
    public int                 NumeroPedido         { get; set; }

    /// <summary>
    /// Nullable, so a missing or null date becomes null instead of DateTime.MinValue; the other
    /// DateTime? members below follow the same rule.
    /// </summary>
    public DateTime?           DataPrevistaEntrega  { get; set; }

    /// <summary>
    /// The attribute fixes the JSON key as "TotalIPI" for both reading and writing, so output uses
    /// that spelling rather than "TotalIpi"; it is a separate member from ValorIPI further down.
    /// </summary>
    [JsonProperty("TotalIPI")]
    public decimal       TotalIpi                 { get; set; }

    /// <summary>
    /// Money values use decimal, which keeps base-ten cents exact; for example, 0.10 + 0.20 gives
    /// exactly 0.30, unlike double.
    /// </summary>
    public decimal             ValorPedido          { get; set; }
    public decimal             FreteOrcamento          { get; set; }
    public decimal             OutrasDespesasInclusas  { get; set; }
    public decimal             ValorSeguro             { get; set; }
    public decimal             Desconto                { get; set; }
    public decimal             DescontoUnitario        { get; set; }

    public string              CodigoProduto        { get; set; }
    public string              CodigoInterno        { get; set; }
    public string              Descricao            { get; set; }

    /// <summary>
    /// Quantities are decimal too, so fractional amounts such as 2.5 are kept.
    /// </summary>
    public decimal             Quantidade           { get; set; }
    public decimal             PrecoUnitario        { get; set; }

    public int                 CodigoCliente        { get; set; }

    public decimal             PesoUnitario         { get; set; }
    public decimal             PesoTotal            { get; set; }

    public string              Modelo               { get; set; }
    public string              Nome                 { get; set; }

    public decimal             QuantidadeDisponivel { get; set; }
    public decimal             DisponibilideVenda   { get; set; }
    /// <summary>
    /// Flag members are plain ints, and the code here gives their values no meaning or range check.
    /// </summary>
    public int                 FlagDisponibilidade  { get; set; }

    public string              CodigoVendedor       { get; set; }

    public DateTime?           DataMarcadaEntrega   { get; set; }

    public string              Turno                { get; set; }
    public string              TipoEntrega          { get; set; }

    public int                 EntregaPosterior     { get; set; }

    public int                 Encomenda            { get; set; }

    public string              FilialRetirada       { get; set; }

    public DateTime?           DataVenda            { get; set; }

    public string              DescricaoLonga       { get; set; }
    public int                 NumeroLista          { get; set; }

    public decimal             QuantidadeFilialRetirada {get;set;}
    public decimal             QuantidadePedidoFornecedor {get;set;}

    public int                 NumeroOrdemRetirada {get;set;}
    public int                 NumeroOrdemTransferencia {get;set;}

    public int                 FaturamentoDireto {get;set;}

    public string              FilialTransferencia {get;set;}

    public string              Fornecedor {get;set;}

    public string              CodigoRoteiro {get;set;}

    public decimal             Volume {get;set;}

    public string              ColunaDisponibilidade {get;set;}

    public string              DocumentoRecEntrega {get;set;}

    public int                 FlagDocumento {get;set;}

    public decimal             ValorSubsTributaria {get;set;}

    public decimal             ValorIPI {get;set;}

    public decimal             DescontoGeral {get;set;}

    public decimal             RateioOutrasDespesas {get;set;}

    public decimal             AcrescimoFinanceiro {get;set;}

    public string              Produto {get;set;}

    /// <summary>
    /// Stored as given: nothing here computes it from Quantidade and PrecoUnitario, so the values
    /// can disagree.
    /// </summary>
    public decimal             PrecoTotal {get;set;}
}
