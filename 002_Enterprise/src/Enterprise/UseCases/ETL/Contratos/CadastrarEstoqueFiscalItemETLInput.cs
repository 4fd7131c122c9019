/*
 * One fiscal stock entry: a product code with an optional fiscal quantity and an optional average
 * unit cost.
 */
namespace Enterprise.UseCases.ETL.Contratos
{
    public record CadastrarEstoqueFiscalItemETLInput
    {
        public string CodigoProduto { get; set; }
        public decimal? QuantidadeFiscal { get; set; }
        public decimal? CustoMedioUnitario { get; set; }
    }
}
