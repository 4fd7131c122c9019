/*
 * Input record for fiscal stock: an optional user id, a branch code, a year and month, and an
 * immutable list of per-product fiscal entries.
 */
namespace Enterprise.UseCases.ETL.Contratos
{
    public record CadastrarEstoqueFiscalETLInput
    {
        public int? UsuarioOid { get; set; }
        public string CodigoFilial { get; set; }
        public int Ano { get; set; }
        public int Mes { get; set; }
        public System.Collections.Immutable.ImmutableList<CadastrarEstoqueFiscalItemETLInput> Produtos { get; set; }
    }
}
