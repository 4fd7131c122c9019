/*
 * Holds the input and result of an expected charge or discount calculation as two plain records.
 * They contain no logic, so any computation or validation happens in the code that fills them.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Financeiro
{
  public record CalcularEncargoDescontoPrevistoInput
  {
    public int OidSuperCategoria { get; set; }
    public int OidTratamento { get; set; }
    public int OidTipoEncargoDesconto { get; set; }
    public decimal ValorEncargo { get; set; }
    /// <summary>
    /// Only these three dates are nullable; Pagamento must always be set.
    /// </summary>
    public DateTime? IncidenciaDesconto { get; set; }
    public DateTime? Vencimento { get; set; }
    public DateTime Pagamento { get; set; }
    public DateTime? UltimaBaixaParcial { get; set; }
    public int OidFilial { get; set; }
    public decimal ValorBase { get; set; }
  }

  public record CalcularEncargoDescontoPrevistoOutput
  {
    public decimal ValorCalculado { get; set;}
    public bool Desconto { get; set;}
    public bool Tarifa { get; set;}
    public bool CustasCartorio { get; set; }
  }
}
