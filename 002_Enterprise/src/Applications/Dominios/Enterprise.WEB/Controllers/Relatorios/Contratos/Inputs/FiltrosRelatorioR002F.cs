/*
 * Filter input like FiltrosRelatorioR002C but with two optional date ranges, one for future price
 * and one for last purchase, and an ordering type from PrecoFuturoDataSet.
 */
using Enterprise.Datasets.Venda.ProdutosRemarcados;
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR002F
    {
        public int[] ListaAreaDeVenda { get; set; } = default!;
        public string[] ListaCodigoProduto { get; set; } = default!;
        public int[] ListaCodigoFornecedor { get; set; } = default!;
        /// <summary>
        /// Each of the four date bounds is nullable, so any of them can be omitted independently.
        /// </summary>
        public DateTime? DataInicialPrecoFuturo { get; set; }
        public DateTime? DataFinalPrecoFuturo { get; set; }
        public DateTime? DataInicialUltimaCompra { get; set; }
        public DateTime? DataFinalUltimaCompra { get; set; }
        public string CondicaoFiltroClasseProduto { get; set; } = default!;
        public string ClasseProduto { get; set; } = default!;
        public string CodigoFilial { get; set; } = default!;
        public string ImprimirCodigoProdutoOuCodFabricante  { get; set; } = default!;
        public string ImprimirDescricaoLonga { get; set; } = default!;
        /// <summary>
        /// Takes the enum's zero value when not bound.
        /// </summary>
        public PrecoFuturoDataSet.TipoOrdenacaoProdutoRemarcadoPrecoDeFuturo Ordenacao { get; set; }
    }
}
