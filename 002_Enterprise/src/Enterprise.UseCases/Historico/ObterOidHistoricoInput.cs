/*
 * Carries the TPO oid, integration type and database context for ObterOidHistorico.
 */
using Enterprise.DB;

namespace Enterprise.UseCases.Historico;

public record ObterOidHistoricoInput
{
    public int TpoOid { get; set; }

    public CodigosTpoIntegracao Tipo { get; set; }

    public EnterpriseDBContext DbContext { get; set; }
}
