/*
 * Property-only link from a revenue-source Id to a branch code and a seller code.
 */
namespace Enterprise.Models
{
    public class FonteReceitaVinculo
    {
        public int Id { get; set; }
        public int IdFonteReceita { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoVendedor { get; set; }
    }
}
