/*
 * Declares the data shapes for listing national CBS/IBS rates: a filter record with two date
 * ranges, one on the start and one on the end of validity, and a result holding a list of rate
 * records.
 */
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Models;

namespace Enterprise.UseCases.TaxaseImpostos;

/// <summary>
/// Each bound is a plain DateTime, so any bound left unset holds DateTime.MinValue.
/// </summary>
public record ListarCBSIBS_NacionalInput
{
    public DateTime DataInicioVigenciaDe {get; set;}
    public DateTime DataInicioVigenciaAte {get; set;}
    public DateTime DataFimVigenciaDe {get; set;}
    public DateTime DataFimVigenciaAte {get; set;}
}

public record CBSIBS_NacionalOutput
{
    public int ID {get; set;}
    public decimal PercentualCBS {get; set;}
    public decimal PercentualIBSEstadual {get; set;}
    public decimal PercentualIBSMunicipal {get; set;}
    public DateTime DataInicioVigencia {get; set;}
    public DateTime DataFimVigencia {get; set;}
    /// <summary>
    /// AtualizadoEm and AtualizadoPorOid are nullable, so a rate with no update information can
    /// still be returned.
    /// </summary>
    public DateTime? AtualizadoEm {get; set;}
    public int? AtualizadoPorOid {get; set;}
    public string AtualizadoPorNome {get; set;}
}

public record ListarCBSIBS_NacionalOutput
{
    public List<CBSIBS_NacionalOutput> Aliquotas_CBSIBS_Nacional {get; set;}
}
