/*
 * Builds the DANFE PDF in the NT 2026.010 landscape layout for one fiscal order, following the
 * same path as the plain landscape flow but with the GerarDanfeNt2026010Pdf input, output and
 * generator types. The checks run first; only valid input reaches DanfePaisagemNt2026010DataSet,
 * whose data is rendered under report code R0058, and any thrown exception is returned as a failed
 * result.
 */
using System;

using Enterprise.Datasets.Danfe;
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

/// <summary>
/// UC-12N — monta o PDF do DANFE no layout <b>paisagem da NT 2026.010</b> para uma ordem fiscal,
/// sem destaque de desconto por item.
/// </summary>
public class GerarDanfePaisagemNt2026010Pdf
{
  /// <summary>
  /// Report code that identifies this layout's PDF to the shared generator.
  /// </summary>
  public const string CodigoDoRelatorio = "R0058";

  public ResultadoOperacao<GerarDanfeNt2026010Pdf.Output> Executar(GerarDanfeNt2026010Pdf.Input input, EnterpriseDBContext dbContext)
  {
    try
    {
      var resultadoValidacao = _ExecutarValidacoes(input);

      if (!resultadoValidacao.DadosValidos)
      {
        return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<GerarDanfeNt2026010Pdf.Output, GerarDanfeNt2026010Pdf.Input>(resultadoValidacao);
      }

      return _ContinuarAposValidacoes(input, dbContext);
    }
    catch (Exception ex)
    {
      // Converts exceptions from the checks, data loading or rendering into a failed result of
      // this output type.
      return Utils.ObterResultadoOperacaoParaExcecao<GerarDanfeNt2026010Pdf.Output>.Obter(ex);
    }
  }

  public Validacoes.ResultadoValidacao<GerarDanfeNt2026010Pdf.Input> _ExecutarValidacoes(GerarDanfeNt2026010Pdf.Input input)
  {
    // Only Modelo PaisagemNt2026010 is accepted here; an input asking for the plain Paisagem
    // layout fails as E0022 even when its other fields are valid.
    return new Validacoes.PipelineValidacoes<GerarDanfeNt2026010Pdf.Input>(input)
      .Adicionar(
        validacaoFn: p => p is not null,
        mensagem: ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)
      .Adicionar(
        validacaoFn: p => p.Renderizador is not null,
        mensagem: ErrosMonitorImpressaoDanfe.RenderizadorNaoInformado)
      .Adicionar(
        validacaoFn: p => p.NumOrd > 0,
        mensagem: ErrosMonitorImpressaoDanfe.NumOrdInvalido)
      .Adicionar(
        validacaoFn: p => p.Modelo == ModeloDanfe.PaisagemNt2026010,
        mensagemFn: p => ErrosMonitorImpressaoDanfe.Mensagem("E0022",
          ("%mensagem", $"O layout {p.Modelo} do DANFE não é gerado pelo UC-12N (paisagem da NT 2026.010).")),
        "E0022")
      .Executar();
  }

  private static ResultadoOperacao<GerarDanfeNt2026010Pdf.Output> _ContinuarAposValidacoes(GerarDanfeNt2026010Pdf.Input input, EnterpriseDBContext dbContext)
  {
    // Discount per item is never highlighted, whatever MontarOpcoes derived from the input.
    var opcoes = GerarDanfeNt2026010Pdf.MontarOpcoes(input) with { DestacarDescontoPorItem = false };

    var dataSet = new DanfePaisagemNt2026010DataSet(dbContext, input.NumOrd, input.FilialOid, opcoes);
    return GerarDanfeNt2026010Pdf.GerarPdfDoDataset(dataSet, input, CodigoDoRelatorio);
  }
}
