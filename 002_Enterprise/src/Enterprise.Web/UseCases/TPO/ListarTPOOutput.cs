/*
 * Holds one listed entry, with HierarquiaNumero, Nome, Codigo and Oid as settable properties
 * compared by value.
 */
namespace Enterprise.UseCases.TPO
{
    public record ListarTPOOutput
    {
        public string HierarquiaNumero { get; set; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public int Oid { get; set; }
    }
}
