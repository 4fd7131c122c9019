/*
 * Declares the shared filter values for the RegistroDeSaida reports as one record of settable
 * properties: a branch code, an optional date range, two int settings and many string-valued print
 * and calculation switches.
 */
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.LivroFiscal.RegistroDeSaida;

/// <summary>
/// As a record, two instances are equal when every property matches; there is no constructor, so
/// callers fill properties one by one.
/// </summary>
public record FiltrosComunsRegistroSaida
{
    public string CodigoFilial { get; set; }
    /// <summary>
    /// Both bounds are nullable, so a missing start or end date can be represented; nothing here
    /// checks that DataInicial comes before DataFinal.
    /// </summary>
    public DateTime? DataInicial { get; set; }
    public DateTime? DataFinal { get; set; }
    public string Oficial { get; set; }
    /// <summary>
    /// This and the other switches are plain strings, not bools, so their accepted values are
    /// decided by the code that reads them, not by this type.
    /// </summary>
    public string ImprimirUfDaNotaFiscal { get; set; }
    public string ImprimirNfDeServico { get; set; }
    /// <summary>
    /// Modelo and NumeroPaginaMapaResumoDoInicioDoPeriodo are non-nullable ints and stay zero when
    /// not set.
    /// </summary>
    public int Modelo { get; set; }
    public string ImprimirTotais { get; set; }
    public string ImprimirIpiEmOutrosIcms { get; set; }
    public string ImprimirNotasFiscaisCanceladas { get; set; }
    public string Cfop { get; set; }
    public string EmitirNomeDaFilial { get; set; }
    public string SerieDaNotaFiscal { get; set; }
    public string ImprimirResumoDeIcmsPorCfop { get; set; }
    public string ImprimirCabecalhoEmTodasPaginas { get; set; }
    public string MostraValorContabilDaNotaFiscalDeConsumidor { get; set; }
    public string TratarMargemParaEncadernacao { get; set; }
    public string ImprimirReducaoZ { get; set; }
    public string TotalizarReducaoZPorDia { get; set; }
    public int NumeroPaginaMapaResumoDoInicioDoPeriodo { get; set; }
    public string ImprimirNumeroLivro { get; set; }
    public string ConsiderarValorContabilDaSimplesRemessa { get; set; }
    public string ImprimirResumoPorEstado { get; set; }
    public string ImprimirNotaFiscalCanceladaComValorZerado { get; set; }
    public string ConsiderarStDestacadoEmOutrasDeIcms { get; set; }
}
