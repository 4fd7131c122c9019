/*
 * Filters for the ledger account lookup: plan, mask, reduced code or account Oid.
 */
namespace Enterprise.UseCases.Contabilidade
{
    public record BuscarContaContabilInput
    {
        public int PlanoDeContasOid { get; set; }
        public string HierarquiaMascara { get; set; }
        public string CodigoReduzido { get; set; }
        public int Oid { get; set; }
    }
}
