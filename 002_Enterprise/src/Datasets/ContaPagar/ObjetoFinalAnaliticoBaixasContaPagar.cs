/*
 * Record for one payment entry in an analytic accounts-payable report. Most fields are settable,
 * but the document number and paid amount are computed from internal fields. This means callers
 * outside the assembly see only the derived results.
 */
using System.Data.SqlTypes;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.ContaPagar;
public record ObjetoFinalAnaliticoBaixasContaPagar
{
    /// <summary>
    /// Trailing spaces are cut from both parts: Codigo "123  " with Serie "A " gives "123/A", and a
    /// null or blank Serie gives just "123".
    /// </summary>
    public string NumeroDocumento => Codigo.TrimEnd() +
                                     (string.IsNullOrWhiteSpace(Serie) ? "" : "/" + Serie.TrimEnd());
    public string Descricao { get; set; }
    public string Fornecedor { get; set; }
    public string Filial { get; set; }
    public string CodigoFilial { get; set; }
    public string DocDeOrigem { get; set; }
    public string NumeroMovimento { get; set; }
    public string Bordero { get; set; }
    public DateTime Pagamento { get; set; }
    public DateTime? Vencimento { get; set; }
    public decimal ValorOriginal { get; set; }
    /// <summary>
    /// ValorOriginal is not used here: principal 100, charges 5 and discounts 10 give a paid value
    /// of 95.
    /// </summary>
    public decimal ValorPago => ValorPrincipal + ValorEncargos - ValorDescontos;
    public decimal ValorEncargos { get; set; }
    public decimal ValorDescontos { get; set; }
    public string TpO { get; set; }
    public string TipoDeDocumento { get; set; }
    public string ContaPagamento { get; set; }
    public string LocalPagamento { get; set; }
    public string DocumentoPagamento { get; set; }
    public string FornecedorAntecipado { get; set; }
    public string FonteReceita { get; set; }
    /// <summary>
    /// These internal members cannot be reached outside the assembly; Codigo, Serie and
    /// ValorPrincipal feed the computed properties above.
    /// </summary>
    internal int Oid { get; set; }
    internal int OidAto { get; set; }
    internal int OidFornecedor { get; set; }
    internal string Codigo { get; set; }
    internal string Serie { get; set; }
    internal decimal ValorPrincipal { get; set; }
}
