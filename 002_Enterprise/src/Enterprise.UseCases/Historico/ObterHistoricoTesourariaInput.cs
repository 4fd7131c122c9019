/*
 * Carries the TPO oid, placeholder values and database context for ObterHistoricoTesouraria.
 */
using Enterprise.DB;

namespace Enterprise.UseCases.Historico;

public record ObterHistoricoTesourariaInput
{
    public int TpoOid { get; set; }

    public PropriedadeHistorico Propriedades { get; set; }

    public EnterpriseDBContext DbContext { get; set; }
}
