/*
 * One listing row with Oid, Nome and Tipo as plain settable values.
 */
namespace Enterprise.UseCases.Financeiro
{
    public record ListarLocaisPortadoresOutput
    {
        public int Oid { get; set; }
        public string Nome { get; set; }
        public string Tipo { get; set; }
    }
}
