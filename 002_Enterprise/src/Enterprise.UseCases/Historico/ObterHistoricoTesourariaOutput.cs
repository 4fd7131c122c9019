/*
 * Holds the resolved history oid and its placeholder-substituted text.
 */
namespace Enterprise.UseCases.Historico;

public record ObterHistoricoTesourariaOutput
{
    public int HistoricoOid { get; set; }

    public string Historico { get; set; }
}
