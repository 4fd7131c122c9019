/*
 * Exposes the dataset registered as R0015 by handing the database context, the R0015 filters and
 * the immutable parameters unchanged to ResumoDeSaidaDataSet, adding no behavior of its own.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Venda.ResumoDeSaida
{
    [Relatorio("R0015")]
    public class ResumoDeSaidaSinteticoDataSet : ResumoDeSaidaDataSet
    {
        public ResumoDeSaidaSinteticoDataSet(
            EnterpriseDBContext dbContext,
            FiltrosRelatorioR0015 filtros,
            ParametrosImutaveis parametrosImutaveis
           ) : base(dbContext, filtros, parametrosImutaveis)
        {
        }
    }
}
