/*
 * Result of GerarCrmObra, carrying the Oid of the created CrmPosNegocio.
 */
namespace Enterprise.UseCases.CRM
{
    public record GerarCrmObraOutput
    {
        public int OidCrmObra { get; set; }
    }
}
