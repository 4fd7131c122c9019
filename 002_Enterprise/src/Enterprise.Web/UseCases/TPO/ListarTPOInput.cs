/*
 * Carries Hierarquia, Nome, Codigo and Oid as settable properties, compared by value as a record.
 */
namespace Enterprise.UseCases.TPO
{
    public record ListarTPOInput
    {
        public string Hierarquia { get; set; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public int Oid { get; set; }
    }
}
