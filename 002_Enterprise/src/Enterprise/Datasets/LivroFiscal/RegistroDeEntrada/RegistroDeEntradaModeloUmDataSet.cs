/*
 * Registers the entry book dataset under report R0018 with that report's filter type. It adds no
 * members and inherits all validation, query and row building.
 */
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.LivroFiscal.RegistroDeEntrada;

[Relatorio("R0018")]
public class RegistroDeEntradaModeloUmDataSet : RegistroDeEntradaDataSet
{
  public RegistroDeEntradaModeloUmDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0018 filtros, ParametrosImutaveis parametrosImutaveis)
    : base(dbContext, filtros, parametrosImutaveis)
  {
  }
}
