/*
 * Registers the entry book dataset under report R000A with that report's filter type. It adds no
 * members and inherits all validation, query and row building.
 */
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.LivroFiscal.RegistroDeEntrada;

[Relatorio("R000A")]
public class RegistroDeEntradaModeloDoisDataSet : RegistroDeEntradaDataSet
{
  public RegistroDeEntradaModeloDoisDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR000A filtros, ParametrosImutaveis parametrosImutaveis)
    : base(dbContext, filtros, parametrosImutaveis)
  {
  }
}
