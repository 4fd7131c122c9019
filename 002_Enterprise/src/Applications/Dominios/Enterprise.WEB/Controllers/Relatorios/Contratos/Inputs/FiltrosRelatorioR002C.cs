/*
 * Filter input with sale areas, product and supplier codes, an optional date range, and a single
 * class together with its condition string.
 */
using Enterprise.Datasets.Venda.ProdutosRemarcados;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR002C
    {
        public int[] ListaAreaDeVenda { get; set; } = default!;
        public string[] ListaCodigoProduto { get; set; } = default!;
        public int[] ListaCodigoFornecedor { get; set; } = default!;
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        /// <summary>
        /// Travels with ClasseProduto; both strings stay null unless assigned.
        /// </summary>
        public string CondicaoFiltroClasseProduto { get; set; } = default!;
        public string ClasseProduto { get; set; } = default!;
        public string CodigoFilial { get; set; } = default!;
        public string ImprimirCodigoOuCodFabricante { get; set; } = default!;
        public string ImprimirDescricaoLonga { get; set; } = default!;
        /// <summary>
        /// Enum nested in PrecoVendaDataSet; when unbound it takes the zero value.
        /// </summary>
        public PrecoVendaDataSet.TipoOrdenacaoProdutoRemarcadoPrecoDeVenda Ordenacao { get; set; }
    }
}
