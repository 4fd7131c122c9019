/*
 * Sums the pending on-order quantities for report R0010 into one line per product and supplier.
 * The shared query and row mapping in the base class run first, and the overridden hook then
 * groups those rows and stores them in Dados.
 */
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Compras.ComprasPendentesVendaSobEncomenda
{
    [Lib.Relatorio("R0010")]
    public class ComprasPendentesVendaSobEncomendaSinteticoDataSet : ComprasPendentesVendaSobEncomendaDataSet
    {
        
        #region Construtor

        public ComprasPendentesVendaSobEncomendaSinteticoDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0010 filtros, Lib.ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis) { }
        #endregion

        #region Métodos sobrescritos
        /// <summary>
        /// Rows with the same product code, description, supplier code and supplier name become one
        /// line. For example, two rows of one product from one supplier with quantities 3 and 2
        /// give a single line with 5. Dates, prices, orders and branches are dropped.
        /// </summary>
        protected override void CarregarDadosDeRetornoDoDataSet(List<ObjetoFinalComprasPendenteSobEncomenda> dados)
        {
            List<ObjetoFinalComprasPendenteSobEncomendaSintetico> resultado = dados
                .GroupBy(x => new { x.CodigoProduto, x.DescricaoProduto, x.CodigoFornecedor, x.NomeFornecedor })
                .Select(g => new ObjetoFinalComprasPendenteSobEncomendaSintetico
                {
                    CodigoFornecedor = g.Key.CodigoFornecedor,
                    NomeFornecedor = g.Key.NomeFornecedor,
                    CodigoProduto = g.Key.CodigoProduto,
                    DescricaoProduto = g.Key.DescricaoProduto,
                    Quantidade = g.Sum(x => x.Quantidade),
                })
                .ToList();
            Dados = resultado;
        }
        #endregion

        /// <summary>
        /// One summarized line per group. CodigoFornecedor is internal and takes part in the
        /// grouping key.
        /// </summary>
        public sealed class ObjetoFinalComprasPendenteSobEncomendaSintetico
        {
            public string NomeFornecedor { get; set; }
            public string CodigoProduto { get; set; }
            public string DescricaoProduto { get; set; }
            public decimal Quantidade { get; set; }
            internal int CodigoFornecedor { get; set; }
        }
    }
}
