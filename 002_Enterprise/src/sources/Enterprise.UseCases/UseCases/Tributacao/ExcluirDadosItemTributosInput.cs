/*
 * Holds the deletion key: a positive Id alone, or an order number plus an optional item number.
 */
namespace Enterprise.UseCases.Tributacao
{
    public record ExcluirDadosItemTributosInput
    {

        public int Id { get; set; }

        public int NumeroDeOrdem { get; set; }

        public int NumeroItem { get; set; }

    }
}
