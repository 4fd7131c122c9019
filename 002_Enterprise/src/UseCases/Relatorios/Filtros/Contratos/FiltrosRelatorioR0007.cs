/*
 * Filters for report R0007: a branch code, an optional date range, a product list, and three
 * options held as strings rather than booleans.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

public class FiltrosRelatorioR0007
{
    public string CodigoFilial { get; set; }
    public DateTime? DataInicial { get; set; }
    public DateTime? DataFinal { get; set; }
    public string[] ListaProdutos { get; set; }
    public string ComIcms { get; set; }
    public string SomenteItensMovimentados { get; set; }
    public string ImprimirDescricaoLonga { get; set; }
}
