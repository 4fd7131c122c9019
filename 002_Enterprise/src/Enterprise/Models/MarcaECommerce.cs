/*
 * E-commerce brand entry on BaseTabela, identified within a platform by PlataformaECommerceOid and
 * Codigo, with an optional CodigoCatalogo.
 */
namespace Enterprise.Models
{
    public class MarcaECommerce : BaseTabela
    {
        public int Id { get; set; }
        public int PlataformaECommerceOid { get; set; }
        public int Codigo { get; set; }
        public string Nome { get; set; }
        public int? CodigoCatalogo { get; set; }
    }
}
