/*
 * Registers report R001B as a dataset that reuses GiroDeEstoqueDataSet unchanged, passing its
 * context, R001B filters and fixed parameters straight to the base constructor.
 */
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Estoque.GiroDeEstoque
{

    [Relatorio("R001B")]
    public class GiroDeEstoqueModeloUmDataSet : GiroDeEstoqueDataSet
    {
        public GiroDeEstoqueModeloUmDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR001B filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis) { }
    }
}
