/*
 * Record carrying one municipality's IBS percentage and its reference-rate variation, valid
 * between two dates, plus who last changed it; the change time and user id are nullable, so an
 * unchanged row can leave them empty.
 */
using System;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
namespace Enterprise.UseCases.TaxaseImpostos;

public record ObterIBS_MunicipalOutput
{  
    public int               ID { get; set; }
    public int  MunicipioOid { get; set; }
    public string            MunicipioNome { get; set; }
    public decimal PercentualIBS { get; set; }
    public decimal PercentualVariacaoAliqReferencia { get; set; }
    public DateTime    DataInicioVigencia                      { get; set; }
    public DateTime    DataFimVigencia                         { get; set; }
    public DateTime?   AtualizadoEm                            { get; set; }
    public int?        AtualizadoPorOid                        { get; set; }
    public string      AtualizadoPorNome                       { get; set; }
} 
