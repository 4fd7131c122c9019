/*
 * Pairs a TipoAprovacao value with a flag telling whether approval succeeded.
 */
namespace Enterprise.UseCases.ProcessamentoNeoCredit;

public record StatusProcessamentoNeocredit
{
    public TipoAprovacao TipoAprovacao { get; set; }
    public bool SucessoAprovacao { get; set; }
}
