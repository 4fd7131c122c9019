/*
 * Defines the filter and row shapes for a receivables search. Number, due-date and issue-date
 * ranges, branch OIDs and paging go in, and each row carries number, dates, amount, branch and
 * customer.
 */
namespace Enterprise.UseCases.Financeiro.Receber;

public record ListarContasAReceberParaPesquisaInput {
    public string? Numero { get; set; }
    public DateTime? VencimentoInicial { get; set; }
    public DateTime? VencimentoFinal { get; set; }
    public DateTime? EmissaoInicial { get; set; }
    public DateTime? EmissaoFinal { get; set; }
    /// <summary>
    /// Valor is not nullable, so an omitted amount arrives as 0 rather than null.
    /// </summary>
    public decimal Valor { get; set; }
    public int[]? FilialOid { get; set; }
    public int? NumeroPagina { get; set; }
    public int? TamanhoPagina { get; set; }
    public DateTime? DataHoraConsulta { get; set; }
};

public record ListarContasAReceberParaPesquisaOutput {
    public int Oid { get; set; }
    public string? Numero { get; set; }
    public DateTime Emissao { get; set; }
    public DateTime Vencimento { get; set; }
    public decimal Valor { get; set; }
    public string Filial { get; set; }
    public string Cliente { get; set; }
};
