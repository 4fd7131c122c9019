/*
 * Filter input with one branch code, an optional date range, product and supplier code lists, a
 * class range, string option flags and a sort choice from MovimentacaoDeEstoqueDataSet.
 */
using Enterprise.Datasets.Estoque.MovimentacaoDeEstoque;
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR0025
    {
        public string CodigoFilial { get; set; } = default!;
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public string[] ListaCodigoProduto { get; set; } = default!;
        public int[] ListaCodigoFornecedor { get; set; } = default!;
        /// <summary>
        /// Tpo codes are kept as strings; like the other arrays, this one stays null unless a value
        /// is assigned.
        /// </summary>
        public string[] Tpo { get; set; } = default!;
        public string ClasseInicial{ get; set; } = default!;
        public string ClasseFinal { get; set; } = default!;
        public string ProdutoSemMovimento { get; set; } = default!;
        public string NotasDeRetorno { get; set; } = default!;
        public string EstoqueAtualMenosReserva { get; set; } = default!;
        public string UtilizaSaldoDaRentabilidade { get; set; } = default!;
        public int[] Disponibilidades { get; set; } = default!;
        public string AgruparProdutoPorNotaFiscal { get; set; } = default!;
        public string ImprimirDescricaoLonga { get; set; } = default!;
        /// <summary>
        /// Non-nullable enum, so an unbound request leaves it at the enum's zero value.
        /// </summary>
        public MovimentacaoDeEstoqueDataSet.TipoOrdenacaoMovimentacaoEstoque OrdenarPorCodigoOuDescricao {  get; set; }
        public string ImprimirMovimentacaoDeLotes { get; set; } = default!;
    }
}
