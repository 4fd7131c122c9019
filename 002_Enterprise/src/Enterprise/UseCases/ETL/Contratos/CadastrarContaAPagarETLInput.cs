/*
 * Groups the ETL input for one document entry tied to a FornecedorOid; all twelve properties are
 * nullable and settable, so any may be missing, and record equality compares them all.
 */
using System;

namespace Enterprise.UseCases.ETL.Contratos;

public record CadastrarContaAPagarETLInput
{
	public int? UsuarioOid { get; set; }
	public int? FornecedorOid { get; set; }
	public string? CodigoFilial { get; set; }
	public string? NumeroDocumento { get; set; }
	public DateTime? DataEmissao { get; set; }
	public DateTime? DataChegada { get; set; }
	public DateTime? DataVencimento { get; set; }
	public decimal? ValorDocumento { get; set; }
	public string? TpoHierarquiaMascara { get; set; }
	public int? TipoDocumentoOid { get; set; }
	public int? LocalPortadorOid { get; set; }
	public string? Historico { get; set; }
}
