/*
 * One sale stock item keyed by product code, holding quantity and unit, minimum and maximum stock,
 * minimum purchase quantity, delivery type, minimum sale factor and last purchase unit price.
 */
namespace Enterprise.UseCases.ETL.Contratos
{
    public record CadastrarEstoqueVendaItemETLInput
    {
        public string CodigoProduto { get; set; }
        public decimal? Quantidade { get; set; }
        public string Unidade { get; set; }
        /// <summary>
        /// Every numeric field here is a nullable decimal, so any of them may be absent.
        /// </summary>
        public decimal? QuantidadeEstoqueMinimo { get; set; }
        public decimal? QuantidadeEstoqueMaximo { get; set; }
        public decimal? QuantidadeMinimaCompra { get; set; }
        public string TipoEntrega { get; set; }
        public decimal? FatorVendaMinima { get; set; }
        public decimal? PrecoUltimaCompraUnitario { get; set; }
    }
}
