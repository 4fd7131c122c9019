/*
 * Origin document kinds with fixed integers; the credit/debit-note variants sit far apart
 * numerically.
 */
namespace Enterprise
{
    public enum TipoDeDocDeOrigem
    {
        DocDeOrigemAPagar = 2472,
        DocDeOrigemAReceber = 2473,
        DocDeOrigemAReceber_NotaCreditoDebito = 15933,
        DocDeOrigemAPagar_NotaCreditoDebito = 26785
    }
}
