/*
 * Filter input selecting branches, suppliers, classes and buyers over an optional period, with a
 * stock balance value and its condition, and a class structure level.
 */
using Enterprise.Datasets.Estoque.ValorTotalDoEstoque;
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR0029
    {
        public string[] Filiais { get; set; } = default!;
        public int[] Fornecedores { get; set; } = default!;
        public string[] Classes { get; set; } = default!;
        public string[] Compradores { get; set; } = default!;
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public string IncluirProdutosNaoMovimentados { get; set; } = default!;
        public int[] Disponibilidades { get; set; } = default!;
        /// <summary>
        /// Paired by name with CondicaoFiltroSaldoEmEstoque; as a non-nullable decimal it is 0 when
        /// not supplied, rather than absent.
        /// </summary>
        public decimal SaldoEmEstoque { get; set; }
        public string CondicaoFiltroSaldoEmEstoque { get; set; } = default!;
        public int NivelEstruturaClasses { get; set; }
        public ValorTotalDoEstoqueDataSet.TipoRelatorioValotTotalDeEstoque PorClasseOuFornecedor { get; set; }
        public string PrecoVendaAtualParaCalculoTotalVendido { get; set; } = default!;
        public string ImprimirDescricaoLonga { get; set; } = default!;
    }

}
