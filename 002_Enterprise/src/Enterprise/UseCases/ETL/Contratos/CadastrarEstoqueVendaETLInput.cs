/*
 * Input record for sale stock: an optional user id, a hierarchy mask string, a branch code and an
 * immutable list of items.
 */
namespace Enterprise.UseCases.ETL.Contratos
{
    public record CadastrarEstoqueVendaETLInput
    {
        public int? UsuarioOid { get; set; }
        public string TpoHierarquiaMascara { get; set; }
        public string CodigoFilial { get; set; }
        public System.Collections.Immutable.ImmutableList<CadastrarEstoqueVendaItemETLInput> Itens { get; set; }
    }
}
