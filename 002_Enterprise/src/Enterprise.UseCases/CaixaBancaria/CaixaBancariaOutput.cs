/*
 * Record holding one row of the listing: its Oid, name, code and a numeric Tipo.
 */
namespace Enterprise.UseCases.CaixaBancaria
{
    public record CaixaBancariaOutput
    {
        public int Oid { get; set; }

        public string Nome { get; set; }

        public string Codigo { get; set; }

        public double Tipo { get; set; }
    }
}
