/*
 * Wraps the contas a receber list returned by a successful search.
 */
using Enterprise.UseCases.Financeiro.Contratos;

namespace Enterprise.UseCases.Financeiro.Receber;

public record BuscarContaAReceberOutput
{
    public IList<ContaAReceberOutput> ContasAReceber { get; set; }
}
