/*
 * Defines a mutable row of per-CFOP fiscal amounts: accounting value, tax base, tax, IPI and
 * substitution, plus grouping, type, rate and issue date.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios;
using Enterprise.UseCases.CentralDeRelatorios.Filtros;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Datasets.LivroFiscal;

/// <summary>
/// Unset decimals read as zero and unset strings as null; DataEmissao is non-nullable, so a row
/// without a date holds DateTime.MinValue.
/// </summary>
public class ObjetoDeSaida
{
    public string CodigoCfop { get; set; }
	public string NomeCfop { get; set; }
	public decimal ValorContabil { get; set; }
	public decimal BaseDeCalculo { get; set; }
	public decimal ValorImposto { get; set; }
	public decimal ValorSemImposto { get; set; }
	public decimal OutrosValores { get; set; }
	public string Ordgrupo { get; set; }
	public string Tipo { get; set; }
	public DateTime DataEmissao { get; set; }
	public decimal Aliquota { get; set; }
	public decimal ValorIpi { get; set; }
	public decimal ValorSubstituicaoTributaria { get; set; }
}
