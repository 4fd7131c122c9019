/*
 * Input record with a settable integer TipoOid and a boolean flag, neither validated.
 */
namespace Enterprise.UseCases.Recebimento;

public record ObterReciboAtoFinanceiroInputReceberVarios
{
    public int TipoOid { get; set; }
    public bool AdiantamentoContabilidade { get; set; }
}
