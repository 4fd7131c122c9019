/*
 * Category attribute with internal and external names, an owning category via CategoriaOid and a
 * second referenced category via OidCategoriaReferenciada.
 */
namespace Enterprise.Models
{
    public class Atributo
    {
        public string Nome { get; set; }
        public string NomeExterno { get; set; }
        public int CategoriaOid { get; set; }
        public Categoria Categoria { get; set; }
        public int OidCategoriaReferenciada { get; set; }
        public Categoria CategoriaReferenciada { get; set; }
    }
}
