/*
 * Pricing fields for changing a product in a sales area; every field is decimal?, so each one may
 * be left null.
 */
namespace Enterprise.UseCases.AreasDeVendas.Contratos
{
    public record DadosAlterarProdutoAreaDeVendasInput
    {
        public decimal? PrecoDeVendaUnidade1 { get; set; }
        public decimal? PrecoDeVendaUnidade2 { get; set; }
        public decimal? MargemDeLucro { get; set; }
        public decimal? Markup { get; set; }
        public decimal? PercentualDescontoMaximo { get; set; }
        public decimal? PercentualComissao { get; set; }
    }
}
