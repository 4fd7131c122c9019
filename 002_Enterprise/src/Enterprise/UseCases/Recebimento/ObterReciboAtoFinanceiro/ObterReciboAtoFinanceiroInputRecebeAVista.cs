/*
 * Input record that holds a single settable integer, OidTipo, with no validation.
 */
namespace Enterprise.UseCases.Recebimento;

public record ObterReciboAtoFinanceiroInputRecebeAVista
{
    public int OidTipo { get; set; }
}
