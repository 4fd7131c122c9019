/*
 * Ties report code R0017 to a dataset that adds no logic, handing its context, filters and fixed
 * parameters to RegistroDeSaidaDataSet.
 */
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Enterprise.Datasets.LivroFiscal.RegistroDeEntrada;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.LivroFiscal.RegistroDeSaida;

[Relatorio("R0017")]
public class RegistroDeSaidaModeloUmDataSet : RegistroDeSaidaDataSet
{
  /// <summary>
  /// The R0017 filter type is accepted here, while all handling happens in the base constructor.
  /// </summary>
  public RegistroDeSaidaModeloUmDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0017 filtros, ParametrosImutaveis parametrosImutaveis)
    : base(dbContext, filtros, parametrosImutaveis)
  {
  }
}
