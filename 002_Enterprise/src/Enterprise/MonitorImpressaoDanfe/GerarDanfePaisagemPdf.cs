/*
 * Builds the landscape DANFE PDF for one fiscal order. Executar runs the input checks and, only
 * when DadosValidos is true, builds the options, loads a DanfePaisagemDataSet through the database
 * context and passes it to GerarDanfePdf with report code R0057; any exception becomes a failed
 * ResultadoOperacao.
 */
using System;

using Enterprise.Datasets.Danfe;
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

/// <summary>
/// UC-12 — monta o PDF do DANFE no layout <b>paisagem</b> para uma ordem fiscal, sem destaque de
/// desconto por item.
/// </summary>
public class GerarDanfePaisagemPdf
{
  public const string CodigoDoRelatorio = "R0057";

  public ResultadoOperacao<GerarDanfePdf.Output> Executar(GerarDanfePdf.Input input, EnterpriseDBContext dbContext)
  {
    try
    {
      var resultadoValidacao = _ExecutarValidacoes(input);

      if (!resultadoValidacao.DadosValidos)
      {
        // Stops before any database access and returns the outcome of the checks as a failure.
        return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<GerarDanfePdf.Output, GerarDanfePdf.Input>(resultadoValidacao);
      }

      return _ContinuarAposValidacoes(input, dbContext);
    }
    catch (Exception ex)
    {
      return Utils.ObterResultadoOperacaoParaExcecao<GerarDanfePdf.Output>.Obter(ex);
    }
  }

  public Validacoes.ResultadoValidacao<GerarDanfePdf.Input> _ExecutarValidacoes(GerarDanfePdf.Input input)
  {
    // The null check is listed before the checks that read p's members; a NumOrd of 0 fails, and a
    // Modelo other than Paisagem fails as E0022 with the received layout named in the message.
    return new Validacoes.PipelineValidacoes<GerarDanfePdf.Input>(input)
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
        validacaoFn: p => p.Modelo == ModeloDanfe.Paisagem,
        mensagemFn: p => ErrosMonitorImpressaoDanfe.Mensagem("E0022",
          ("%mensagem", $"O layout {p.Modelo} do DANFE não é gerado pelo UC-12 (paisagem).")),
        "E0022")
      .Executar();
  }

  private static ResultadoOperacao<GerarDanfePdf.Output> _ContinuarAposValidacoes(GerarDanfePdf.Input input, EnterpriseDBContext dbContext)
  {
    // Copies the options built from the input but always turns off per-item discount highlighting.
    var opcoes = GerarDanfePdf.MontarOpcoes(input) with { DestacarDescontoPorItem = false };

    var dataSet = new DanfePaisagemDataSet(dbContext, input.NumOrd, input.FilialOid, opcoes);
    return GerarDanfePdf.GerarPdfDoDataset(dataSet, input, CodigoDoRelatorio);
  }
}
