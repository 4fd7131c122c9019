/*
 * A flat record holding one row of receivable data. Its public properties carry Display labels,
 * and two read-only values, the document number and the received amount, are recomputed from other
 * members on each read rather than stored.
 */
using System.ComponentModel.DataAnnotations;

namespace Enterprise.Datasets.ContaReceber;

public record ObjetoFinalAnaliticoBaixasContaReceber
{
    /// <summary>
    /// Trailing spaces are trimmed from both parts, and the slash appears only when Serie has
    /// visible text. For example, Codigo "123  " with Serie "A " gives "123/A", while a blank Serie
    /// gives just "123".
    /// </summary>
    public string NumeroDocumento => Codigo.TrimEnd() + (string.IsNullOrWhiteSpace(Serie) ? "" : "/" + Serie.TrimEnd());

    [Display(Name = "Cliente")]
    public string? Cliente { get; set; }

    [Display(Name = "Filial")]
    public string? Filial { get; set; }

    [Display(Name = "Código Filial")]
    public string? CodigoFilial { get; set; }

    [Display(Name = "Doc. Orig.")]
    public string? DocDeOrigem { get; set; }

    [Display(Name = "Nro. Interno")]
    public string? NumeroInterno { get; set; }

    [Display(Name = "Nro. Movimento")]
    public string? NumeroMovimento { get; set; }

    [Display(Name = "Recebimento")]
    public DateTime Recebimento { get; set; }

    [Display(Name = "Vencimento")]
    public DateTime? Vencimento { get; set; }

    [Display(Name = "Processamento")]
    public DateTime? Processamento { get; set; }

    [Display(Name = "Vlr. Original")]
    public decimal ValorOriginal { get; set; }

    /// <summary>
    /// Tarifas and JurosEspecial are not part of this sum. For example, principal 100 plus encargos
    /// 5 and custas 2, minus descontos 3, gives 104.
    /// </summary>
    [Display(Name = "Vlr. Recebido")]
    public decimal ValorRecebido => ValorPrincipal + (ValorEncargos + ValorCustasCartorio) - ValorDescontos;

    [Display(Name = "Vlr. Encargos")]
    public decimal ValorEncargos { get; set; }

    [Display(Name = "Vlr. Descontos")]
    public decimal ValorDescontos { get; set; }

    [Display(Name = "Vlr. Tarifas")]
    public decimal ValorTarifas { get; set; }

    [Display(Name = "Vlr. Custas Cartório")]
    public decimal ValorCustasCartorio { get; set; }

    [Display(Name = "Vlr. Juros Especial")]
    public decimal ValorJurosEspecial { get; set; }

    [Display(Name = "Dias em Atraso")]
    public int DiasAtraso { get; set; }

    [Display(Name = "TpO")]
    public string? TpO { get; set; }

    [Display(Name = "Tipo de Documento")]
    public string? TipoDeDocumento { get; set; }

    [Display(Name = "Nro. Cotação/Pedido")]
    public string? NumeroCotacaoPedido { get; set; }

    [Display(Name = "Tipo de Cobrança")]
    public string? TipoDeCobranca { get; set; }

    [Display(Name = "Conta")]
    public string? ContaRecebimento { get; set; }

    [Display(Name = "Local")]
    public string? LocalRecebimento { get; set; }

    [Display(Name = "Documento de Pagamento")]
    public string? DocumentoRecebimento { get; set; }

    [Display(Name = "Fonte de Receita")]
    public string? FonteReceita { get; set; }

    /// <summary>
    /// These internal members have no Display label and are not visible outside the assembly.
    /// </summary>
    internal int Oid { get; set; }
    internal int OidAto { get; set; }
    internal int OidCliente { get; set; }
    internal string? Codigo { get; set; }
    internal string? Serie { get; set; }

    /// <summary>
    /// This is the base amount that ValorRecebido adds charges to and subtracts discounts from.
    /// </summary>
    internal decimal ValorPrincipal { get; set; }
}
