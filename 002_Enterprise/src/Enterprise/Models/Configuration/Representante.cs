/*
 * Plain data holder. RepresentanteConfiguration maps Codigo as the key, so Oid is only an ordinary
 * column.
 */
namespace Enterprise.Models
{
    /// <summary>
    /// Representante (tabela REPRESECAD).
    /// </summary>
    public class Representante
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string Cgc { get; set; }
        public int Oid { get; set; }
    }
}
