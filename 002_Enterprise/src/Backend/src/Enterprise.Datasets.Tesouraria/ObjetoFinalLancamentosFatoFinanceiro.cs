/*
 * Mutable record for one result row of cash-account entries, combining text fields, entry and
 * availability dates, an optional reconciliation date and a decimal amount.
 */
namespace Enterprise.Datasets.Tesouraria;

public record ObjetoFinalLancamentosFatoFinanceiro
{
    public string? ContaCaixa       { get; set; }
    public string? Documento        { get; set; }
    public string? Situacao         { get; set; }
    public string? Emissao          { get; set; }
    public string? CodigoFilial     { get; set; }
    public string? Filial           { get; set; }
    public DateTime Lancamento      { get; set; }
    public DateTime Disponibilidade  { get; set; }
    /// <summary>
    /// Null when the entry has no reconciliation date, unlike the two non-nullable dates above.
    /// </summary>
    public DateTime? Conciliacao     { get; set; }
    public string? TpO              { get; set; }
    public decimal Valor            { get; set; }
    public string? Sinal            { get; set; }
    public string? Historico        { get; set; }
    public string? Transferencia    { get; set; }
    public string? FonteReceita     { get; set; }
    /// <summary>
    /// Internal, so code outside this assembly can neither read nor set it.
    /// </summary>
    internal int   OidFato          { get; set; }
}
