/*
 * Flat record carrying a boleto's document, amount, due date, status, note, control id, date,
 * customer and integration id, with no logic of its own.
 */
namespace Enterprise.Fox.UseCases.Boleto;

public record BoletosTecnoSpeedFoxOutPut
{
    public string Documento { get; set; }
    public decimal Valor { get; set; }
    public DateTime? Vencimento { get; set; }
    public string Status { get; set; }
    public string Observacao { get; set; }
    public int IdControle { get; set; }
    public DateTime? Data { get; set; }
    public string Cliente { get; set; }
    public string IdIntegracao { get; set; }
}
