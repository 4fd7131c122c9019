/*
 * Produces the DANFE PDF in the older front/back layout. It checks the input, builds a
 * DanfeFrenteVersoDataSet and renders report R0055 through GerarDanfePdf's shared option builder
 * and PDF routine. Exceptions raised during validation or generation are caught and returned as a
 * failed ResultadoOperacao.
 */
using Enterprise.DB;
using Enterprise.Datasets.Danfe;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

/// <summary>
/// Monta o PDF do DANFE Frente/Verso (leiaute legado) — gera o dataset DanfeFrenteVersoDataSet e renderiza
/// o relatório R0055. A imagem do verso é obrigatória.
/// </summary>
public class GerarDanfeFrenteVersoPdf
{
    public const string CodigoDoRelatorio = "R0055";

    public ResultadoOperacao<GerarDanfePdf.Output> Executar(GerarDanfePdf.Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            // Pipeline errors are returned unchanged, and the dataset is built only after every
            // check passes.
            ResultadoValidacao<GerarDanfePdf.Input> resultadoDasValidacoes = _ExecutarValidacoes(input);
            if (!resultadoDasValidacoes.DadosValidos)
            {
                return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<GerarDanfePdf.Output, GerarDanfePdf.Input>(resultadoDasValidacoes);
            }
            return _ContinuarAposValidacoes(input, dbContext);
        }
        catch (Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<GerarDanfePdf.Output>.Obter(excecao);
        }
    }

    /// <summary>
    /// The back image check needs a non-blank path and a file that exists on disk at call time, so
    /// a whitespace path and a deleted file both yield E0022. The branch and the note's existence
    /// are not checked here.
    /// </summary>
    public ResultadoValidacao<GerarDanfePdf.Input> _ExecutarValidacoes(GerarDanfePdf.Input input)
    {
        return new PipelineValidacoes<GerarDanfePdf.Input>(input)
            .Adicionar(p => p != null, ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)
            .Adicionar(p => p.Renderizador != null, ErrosMonitorImpressaoDanfe.RenderizadorNaoInformado)
            .Adicionar(p => p.NumOrd > 0, ErrosMonitorImpressaoDanfe.NumOrdInvalido)
            // A imagem do verso é obrigatória. [E0022]
            .Adicionar(
                p => !string.IsNullOrWhiteSpace(p.CaminhoImagemVerso) && File.Exists(p.CaminhoImagemVerso),
                ErrosMonitorImpressaoDanfe.DoCatalogoComDetalhe<GerarDanfePdf.Input>(
                    "E0022",
                    "Frente/verso sem a imagem do verso (parâmetro CAMINHO_ARQ_INFO_VERSO_DANFE): o legado imprime o modelo normal."),
                codigoErro: "E0022")
            .Executar();
    }

    private static ResultadoOperacao<GerarDanfePdf.Output> _ContinuarAposValidacoes(GerarDanfePdf.Input input, EnterpriseDBContext dbContext)
    {
        // Options come from GerarDanfePdf.MontarOpcoes, while NumOrd and FilialOid are passed to
        // the dataset separately.
        var dataset = new DanfeFrenteVersoDataSet(dbContext, input.NumOrd, input.FilialOid, GerarDanfePdf.MontarOpcoes(input));

        return GerarDanfePdf.GerarPdfDoDataset(dataset, input, CodigoDoRelatorio);
    }
}
