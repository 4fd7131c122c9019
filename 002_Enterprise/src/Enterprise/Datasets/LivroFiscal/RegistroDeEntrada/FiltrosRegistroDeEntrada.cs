/*
 * Carries the filter and print options for an entry-register report as one mutable record; nothing
 * here validates or links the values, so readers get them exactly as set.
 */
namespace Enterprise.Datasets.LivroFiscal.RegistroDeEntrada;

public record FiltrosRegistroDeEntrada
{
  public string? CodigoFilial { get; set; }
  /// <summary>
  /// Nullable, so an unset start date stays null; nothing checks that DataInicial is at or before
  /// DataFinal.
  /// </summary>
  public DateTime? DataInicial { get; set; }
  public DateTime? DataFinal { get; set; }
  public string? Oficial { get; set; }
  /// <summary>
  /// This and the other yes/no-style options are strings, not booleans; which values count is
  /// decided by the code that reads them.
  /// </summary>
  public string? ImprimirNotaFiscalDeServico { get; set; }
  public string? ImprimirUfDaNotaFiscal { get; set; }
  /// <summary>
  /// Not nullable, so an unset Modelo reads as 0 rather than null.
  /// </summary>
  public int Modelo { get; set; }
  public string? ImprimirTotais { get; set; }
  public string? ImprimirIpiEmOutrosIcms { get; set; }
  public string? ImprimirNotasFiscaisCanceladas { get; set; }
  public string? Cfop { get; set; }
  public string? EmitirNomeDaFilial { get; set; }
  public string? SerieDaNotaFiscal { get; set; }
  public string? ImprimirResumoDeIcmsPorCfop { get; set; }
  public string? ImprimirCabecalhoEmTodasPaginas { get; set; }
  public string? MostraValorContabilDaNotaFiscalDeConsumidor { get; set; }
  public string? TratarMargemParaEncadernacao { get; set; }
  public string? TotalizarReducaoZPorDia { get; set; }
  public int NumeroPaginaMapaResumoDoInicioDoPeriodo { get; set; }
  public string? ImprimirNumeroLivro { get; set; }
  public string? ConsiderarValorContabilDaSimplesRemessa { get; set; }
  public string? ImprimirResumoPorEstado { get; set; }
  public string? ImprimirNotaFiscalCanceladaComValorZerado { get; set; }
  public string? ConsiderarStDestacadoEmOutrasDeIcms { get; set; }
  public DateTime? DataEmissaoInicial { get; set; }
  public DateTime? DataEmissaoFinal { get; set; }
  public string? ImprimirObservacaoDaNota { get; set; }
  public string? ListarDadosDosEmitentes { get; set; }
  public string? OrdenarPorNumeroDaNota { get; set; }
  public string? ImprimirObservacaoDeIPI_ST { get; set; }
  /// <summary>
  /// Record equality compares this array by reference, so two filters holding equal supplier codes
  /// in separate arrays are not equal.
  /// </summary>
  public int[]? ListaCodigoFornecedor { get; set; }
}
