/*
 * Result of GravarCrmObra, carrying the Oid of the created CrmPosNegocio.
 */
namespace Enterprise.UseCases.CRM
{
    public record GravarCrmObraOutput
    {
        public int OidCrmObra { get; set; }
    }
}
