/*
 * Registers report R0016 as a subclass that reuses `ResumoDeSaidaDataSet` as it is, passing its
 * context, filters and parameters straight through.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Venda.ResumoDeSaida
{
    [Relatorio("R0016")]
    public class ResumoDeSaidaAnaliticoDataSet(
        EnterpriseDBContext dbContext,
        FiltrosRelatorioR0016 filtros,
        ParametrosImutaveis parametrosImutaveis
    ) : ResumoDeSaidaDataSet(dbContext, filtros, parametrosImutaveis);
}
