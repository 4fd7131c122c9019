/*
 * Registers three report data sets for ResumoDeIcmsDataSet. Each one only binds a report code, a
 * filter type and an Entrada or Saida kind. They add no members, so their behaviour comes from the
 * base class.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Datasets.LivroFiscal.ResumoDeIcms;

/// <summary>
/// This is the only one of the three that passes TipoResumoIcms.Entrada.
/// </summary>
[Relatorio("R0022")]
public class ResumoDeIcmsEntradaModeloUmDataSet(EnterpriseDBContext dbContext,  FiltrosRelatorioR0022 filtros, ParametrosImutaveis parametrosImutaveis) : ResumoDeIcmsDataSet(dbContext, filtros, parametrosImutaveis, TipoResumoIcms.Entrada);

[Relatorio("R0021")]
public class ResumoDeIcmsSaidaModeloDoisDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0021 filtros, ParametrosImutaveis parametrosImutaveis) : ResumoDeIcmsDataSet(dbContext, filtros, parametrosImutaveis, TipoResumoIcms.Saida);

/// <summary>
/// This has the same Saida kind as the R0021 class; the two differ only in report code and filter
/// type.
/// </summary>
[Relatorio("R001F")]
public class ResumoDeIcmsSaidaModeloUmDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR001F filtros, ParametrosImutaveis parametrosImutaveis) : ResumoDeIcmsDataSet(dbContext, filtros, parametrosImutaveis, TipoResumoIcms.Saida);
