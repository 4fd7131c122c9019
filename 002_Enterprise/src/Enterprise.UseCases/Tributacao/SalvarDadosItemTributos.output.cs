/*
 * Reply of the item tax save: the shared item fields plus the stored row's Id and a separate
 * ValorIBS.
 */
namespace Enterprise.UseCases.Tributacao
{
    public record SalvarDadosItemTributosOutput : CamposDadosItemTributos
    {
        private int id;
        private decimal? valorIBS;

        public int Id
        {
            get => id;
            set => id = value;
        }

        public decimal? ValorIBS
        {
            get => valorIBS;
            set => valorIBS = value;
        }
    }
}
