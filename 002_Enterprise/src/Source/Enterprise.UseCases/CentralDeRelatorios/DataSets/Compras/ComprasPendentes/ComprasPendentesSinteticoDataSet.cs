/*
 * Produces report R0008, the summary form of the pending-purchases report, by collapsing the
 * per-order rows left by ComprasPendentesDataSet into one line per product.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Compras.ComprasPendentes;

[Relatorio("R0008")]
public class ComprasPendentesSinteticoDataSet : ComprasPendentesDataSet
{
    public ComprasPendentesSinteticoDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0008 filtros, ParametrosImutaveis parametrosImutaveis) 
        : base(dbContext, filtros, parametrosImutaveis)
    {
    }
    
    /// <summary>
    /// Groups by product code, description, supplier code and name, and the BloqueiaDesdobramento
    /// text, summing QuantidadeComprar; two orders needing 2 and 3 units of the same product give
    /// one line of 5. Rows that differ only in BloqueiaDesdobramento stay on separate lines.
    /// </summary>
    protected override void CarregarDadosDeRetornoDoDataSet(List<ObjetoFinalComprasPendente> dados)
    {
        var produtoSinteticoPendente = dados.GroupBy(x => new { 
                                    x.CodigoProduto, 
                                    x.DescricaoProduto,
                                    x.CodigoFornecedor, 
                                    x.NomeFornecedor,
                                    x.BloqueiaDesdobramento })
                                      .Select(g => new ObjetoFinalComprasPendenteSintetico
                                      {
                                          CodigoFornecedor = g.Key.CodigoFornecedor,
                                          NomeFornecedor = g.Key.NomeFornecedor,
                                          CodigoProduto = g.Key.CodigoProduto,
                                          DescricaoProduto = g.Key.DescricaoProduto,
                                          BloqueiaDesdobramento = g.Key.BloqueiaDesdobramento,
                                          QuantidadeComprar = g.Sum(x => x.QuantidadeComprar)
                                      }).ToList();

        Dados = produtoSinteticoPendente;
    }
    
    /// <summary>
    /// Summary row type; CodigoFornecedor is internal, so it takes part in the grouping key without
    /// being a public column.
    /// </summary>
    public sealed class ObjetoFinalComprasPendenteSintetico
    {
        public string NomeFornecedor { get; set; }
        public string CodigoProduto { get; set; }
        public string DescricaoProduto { get; set; }
        public decimal QuantidadeComprar { get; set; }
        public string BloqueiaDesdobramento { get; set; }
        internal int CodigoFornecedor { get; set; }
    }
}
