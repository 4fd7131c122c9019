/*
 * Holds report R001A's filters as a mutable class with the same properties as
 * FiltrosRelatorioR0019, plus the two string settings Paginar and ImprimirDescricaoLonga.
 */
using System;

namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
public class FiltrosRelatorioR001A
{
	public string CodigoFilial { get; set; }
	public DateTime? DataEmissaoInicial { get; set; }
	public DateTime? DataEmissaoFinal { get; set; }
	public int[] ListaDeDestinatarios { get; set; }
	public string Vendedor { get; set; }
	public string CondicaoVendedor { get; set; }
	public string Transportadora { get; set; }
	public string CondicaoTransportadora { get; set; }
	public int[] Tpo { get; set; }
	/// <summary>
	/// This is a non-nullable int, as is TipoRelatorio, so both read 0 when never set, while the
	/// dates, strings and arrays read null.
	/// </summary>
	public int LocalPortador { get; set; }
	public string CondicaoLocalPortador { get; set; }
    public DateTime? DataConfirmacaoDeCargaInicial { get; set; }
    public DateTime? DataConfirmacaoDeCargaFinal { get; set; }
    public string Paginar { get; set; }
    public string ImprimirDescricaoLonga { get; set; }
    public int TipoRelatorio { get; set; }
}
