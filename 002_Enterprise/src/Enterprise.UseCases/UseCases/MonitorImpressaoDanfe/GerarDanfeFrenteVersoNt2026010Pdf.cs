/*
 * Builds the DANFE PDF for the front/back NT 2026.010 layout. It validates the input, builds a
 * DanfeFrenteVersoNt2026010DataSet and passes it to GerarDanfeNt2026010Pdf.GerarPdfDoDataset with
 * report code R0059. It shares its Input and Output types and its option building with
 * GerarDanfeNt2026010Pdf, which calls it for the FrenteVersoNt2026010 model after running its own
 * checks. Any exception is returned as a failed ResultadoOperacao instead of escaping.
 */
using Enterprise.DB;
using Enterprise.Datasets.Danfe;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

/// <summary>
/// Monta o PDF do DANFE Frente/Verso da NT 2026.010 a partir do DanfeFrenteVersoNt2026010DataSet.
/// </summary>
public class GerarDanfeFrenteVersoNt2026010Pdf
{
    /// <summary>Código de relatório do Frente/Verso NT 2026.010.</summary>
    public const string CodigoDoRelatorio = "R0059";

    public ResultadoOperacao<GerarDanfeNt2026010Pdf.Output> Executar(GerarDanfeNt2026010Pdf.Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            // Validation runs before any database access, so a failed check returns its errors
            // without building the dataset.
            ResultadoValidacao<GerarDanfeNt2026010Pdf.Input> resultadoDasValidacoes = _ExecutarValidacoes(input);
            if (!resultadoDasValidacoes.DadosValidos)
            {
                return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<GerarDanfeNt2026010Pdf.Output, GerarDanfeNt2026010Pdf.Input>(resultadoDasValidacoes);
            }
            return _ContinuarAposValidacoes(input, dbContext);
        }
        catch (Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<GerarDanfeNt2026010Pdf.Output>.Obter(excecao);
        }
    }

    /// <summary>
    /// This pipeline does not check FilialOid, the model or whether the note exists. The back image
    /// needs a non-blank path that names a file on disk when this runs, so a null path and a path
    /// to a missing file both fail with E0022.
    /// </summary>
    public ResultadoValidacao<GerarDanfeNt2026010Pdf.Input> _ExecutarValidacoes(GerarDanfeNt2026010Pdf.Input input)
    {
        return new PipelineValidacoes<GerarDanfeNt2026010Pdf.Input>(input)
            .Adicionar(p => p != null, ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)
            .Adicionar(p => p.Renderizador != null, ErrosMonitorImpressaoDanfe.RenderizadorNaoInformado)
            .Adicionar(p => p.NumOrd > 0, ErrosMonitorImpressaoDanfe.NumOrdInvalido)
            // A imagem do verso é obrigatória.
            .Adicionar(
                p => !string.IsNullOrWhiteSpace(p.CaminhoImagemVerso) && File.Exists(p.CaminhoImagemVerso),
                ErrosMonitorImpressaoDanfe.DoCatalogoComDetalhe<GerarDanfeNt2026010Pdf.Input>(
                    "E0022",
                    "Frente/verso sem a imagem do verso (parâmetro CAMINHO_ARQ_INFO_VERSO_DANFE): o legado imprime o modelo normal."),
                codigoErro: "E0022")
            .Executar();
    }

    private static ResultadoOperacao<GerarDanfeNt2026010Pdf.Output> _ContinuarAposValidacoes(GerarDanfeNt2026010Pdf.Input input, EnterpriseDBContext dbContext)
    {
        // NumOrd and FilialOid go to the dataset directly, and the rest of the input arrives as
        // DanfeOpcoes. Loading and the item-count checks happen inside GerarPdfDoDataset.
        var dataset = new DanfeFrenteVersoNt2026010DataSet(dbContext, input.NumOrd, input.FilialOid, GerarDanfeNt2026010Pdf.MontarOpcoes(input));

        return GerarDanfeNt2026010Pdf.GerarPdfDoDataset(dataset, input, CodigoDoRelatorio);
    }
}
