/*
 * One GTIN prefix range, with its start and end prefixes kept as strings.
 */
namespace Enterprise.Models
{
    public class PrefixoGTIN
    {
        public int Id { get; set; }

        public string PrefixoInicial { get; set; }

        public string PrefixoFinal { get; set; }
    }
}
