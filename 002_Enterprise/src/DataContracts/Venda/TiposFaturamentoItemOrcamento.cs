/*
 * Implicit numbering gives 0 and 1, matching the StringValue Value codes "0" and "1"; reordering
 * the members would break that match.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum TiposFaturamentoItemOrcamento
    {
        [StringValue(Description = "Transferência", Value = "0")]
        Transferencia,
        [StringValue(Description = "Direto para o cliente", Value = "1")]
        DiretoCliente
    }
}
