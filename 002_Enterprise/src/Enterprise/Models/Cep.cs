/*
 * Postal code row with street, neighbourhood and optional neighbourhood category, city name with
 * required city Oid and navigation, and state abbreviation.
 */
namespace Enterprise.Models
{
    public class Cep
    {
        public string CodigoCep { get; set; }
        public string Logradouro { get; set; }
        public string Bairro { get; set; }
        public Categoria CategoriaBairro { get; set; }
        public int? CategoriaBairroOid { get; set; }

        public string NomeCidade { get; set; }
        public int CidadeOid { get; set; }
        public Cidade Cidade { get; set; }
        public string UF { get; set; }
    }
}
