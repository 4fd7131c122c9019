/*
 * Registers the entry book dataset under report R000B with that report's filter type. It adds no
 * members and inherits all validation, query and row building.
 */
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.LivroFiscal.RegistroDeEntrada;

[Relatorio("R000B")]
public class RegistroDeEntradaModeloCincoDataSet : RegistroDeEntradaDataSet
{
  public RegistroDeEntradaModeloCincoDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR000B filtros, ParametrosImutaveis parametrosImutaveis)
    : base(dbContext, filtros, parametrosImutaveis)
  {
  }
}
