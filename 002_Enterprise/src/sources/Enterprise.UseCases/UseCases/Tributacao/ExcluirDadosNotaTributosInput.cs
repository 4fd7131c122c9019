/*
 * Holds the deletion key: the order number whose note tax record is removed.
 */
namespace Enterprise.UseCases.Tributacao
{
    public record ExcluirDadosNotaTributosInput
    {

        public int NumeroDeOrdem { get; set; }

    }
}
