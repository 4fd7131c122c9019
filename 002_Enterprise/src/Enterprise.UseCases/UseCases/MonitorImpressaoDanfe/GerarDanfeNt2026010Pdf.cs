/*
 * Generates the DANFE PDF for the NT 2026.010 layouts. Executar validates the input, including a
 * database lookup to confirm the note exists, and then dispatches on Modelo. Portrait is built
 * here with a DanfeRetratoNt2026010DataSet and report R0056, landscape goes to
 * GerarDanfePaisagemNt2026010Pdf, and front/back goes to GerarDanfeFrenteVersoNt2026010Pdf.
 * MontarOpcoes and GerarPdfDoDataset are public and static, so the front/back class reuses the
 * same option mapping, loading, item-count checks and Jasper compile-then-render path.
 */
using Enterprise.DB;
using Enterprise.Datasets.Danfe;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

/// <summary>
/// Despacha o PDF do DANFE NT 2026.010 pelo modelo escolhido: Retrato, Paisagem
/// (<see cref="GerarDanfePaisagemNt2026010Pdf"/>) ou Frente/Verso (<see cref="GerarDanfeFrenteVersoNt2026010Pdf"/>).
/// O genérico <see cref="GerarPdfDoDataset"/> resolve dados e renderização.
/// </summary>
public class GerarDanfeNt2026010Pdf
{
    /// <summary>Modelos do DANFE NT 2026.010 que esta classe gera em PDF.</summary>
    public static bool ModeloEhSuportado(ModeloDanfe modelo)
    {
        // Any other ModeloDanfe value fails validation with E0022, so _ContinuarAposValidacoes
        // only ever receives one of these three.
        return modelo is ModeloDanfe.RetratoNt2026010 or ModeloDanfe.PaisagemNt2026010 or ModeloDanfe.FrenteVersoNt2026010;
    }

    /// <summary>Output: Pdf (PDF gerado) + CodigoRelatorio (do leiaute escolhido).</summary>
    public ResultadoOperacao<GerarDanfeNt2026010Pdf.Output> Executar(GerarDanfeNt2026010Pdf.Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            // dbContext is passed to the validation because one of the checks queries the database
            // for the note.
            ResultadoValidacao<GerarDanfeNt2026010Pdf.Input> resultadoDasValidacoes = _ExecutarValidacoes(input, dbContext);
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
    /// The renderer must name both a template folder and a work folder, because _RenderizarPdf
    /// passes them to the compilation. An unsupported model yields E0022, a note not found yields
    /// E0020, and a front/back request without a usable back image yields E0022 again. That last
    /// check passes for every other model, so only FrenteVersoNt2026010 needs CaminhoImagemVerso to
    /// name an existing file.
    /// </summary>
    public ResultadoValidacao<GerarDanfeNt2026010Pdf.Input> _ExecutarValidacoes(GerarDanfeNt2026010Pdf.Input input, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<GerarDanfeNt2026010Pdf.Input>(input)
            .Adicionar(p => p != null, ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)
            .Adicionar(p => p.Renderizador != null, ErrosMonitorImpressaoDanfe.RenderizadorNaoInformado)
            .Adicionar(
                p => !string.IsNullOrWhiteSpace(p.Renderizador.DiretorioDosModelos) && !string.IsNullOrWhiteSpace(p.Renderizador.PastaDeTrabalho),
                "O renderizador precisa informar a pasta dos modelos e a pasta de trabalho.")
            .Adicionar(p => p.NumOrd > 0, ErrosMonitorImpressaoDanfe.NumOrdInvalido)
            .Adicionar(p => p.FilialOid > 0, ErrosMonitorImpressaoDanfe.FilialNaoInformada)
            .Adicionar(
                p => ModeloEhSuportado(p.Modelo),
                p => ErrosMonitorImpressaoDanfe.Mensagem(
                    "E0022",
                    ("%mensagem", $"O layout {p.Modelo} do DANFE não é gerado em PDF por este UseCase (leiaute da NT 2026.010) ou ainda não é suportado.")),
                codigoErro: "E0022")
            .Adicionar(
                p => ConsultasDanfeNt2026010.NotaExiste(dbContext, p.NumOrd),
                p => ErrosMonitorImpressaoDanfe.Mensagem("E0020", ("%mensagem", ErrosMonitorImpressaoDanfe.NotaNaoExisteEmSaidaNemEntrada(p.NumOrd))),
                codigoErro: "E0020")
            // Frente/Verso exige a imagem do verso. [E0022]
            .Adicionar(
                p => p.Modelo != ModeloDanfe.FrenteVersoNt2026010 || (!string.IsNullOrWhiteSpace(p.CaminhoImagemVerso) && File.Exists(p.CaminhoImagemVerso)),
                ErrosMonitorImpressaoDanfe.DoCatalogoComDetalhe<GerarDanfeNt2026010Pdf.Input>(
                    "E0022",
                    "Frente/verso (FrenteVersoNt2026010) sem a imagem do verso (parâmetro CAMINHO_ARQ_INFO_VERSO_DANFE): o legado imprime o modelo normal."),
                codigoErro: "E0022")
            .Executar();
    }

    private static ResultadoOperacao<GerarDanfeNt2026010Pdf.Output> _ContinuarAposValidacoes(GerarDanfeNt2026010Pdf.Input input, EnterpriseDBContext dbContext)
    {
        // The default branch is reached only by FrenteVersoNt2026010, because validation has
        // already rejected unsupported models.
        switch (input.Modelo)
        {
            case ModeloDanfe.RetratoNt2026010:
                {
                    var dataset = new DanfeRetratoNt2026010DataSet(dbContext, input.NumOrd, input.FilialOid, MontarOpcoes(input));

                    return GerarPdfDoDataset(dataset, input, "R0056");
                }
            case ModeloDanfe.PaisagemNt2026010:
                return new GerarDanfePaisagemNt2026010Pdf().Executar(input, dbContext);
            default:
                // This class validates the input again with its own narrower pipeline and returns
                // through GerarPdfDoDataset with code R0059.
                return new GerarDanfeFrenteVersoNt2026010Pdf().Executar(input, dbContext);
        }
    }

    /// <summary>As opções do DanfeOpcoes a partir dos parâmetros do Input.</summary>
    public static DanfeOpcoes MontarOpcoes(GerarDanfeNt2026010Pdf.Input input)
    {
        // Only formatting and printing options are copied. NumOrd and FilialOid go to the dataset
        // constructor, and Modelo and Renderizador are used only by this class.
        return new DanfeOpcoes
        {
            CasasDecimaisQuantidade = input.CasasDecimaisQuantidade,
            CasasDecimaisValorUnitario = input.CasasDecimaisValorUnitario,
            Logotipo = input.Logotipo,
            TipoLogotipo = input.TipoLogotipo,
            DestacarDescontoPorItem = input.DestacarDescontoPorItem,
            Origem = input.Origem,
            UsuarioOid = input.UsuarioOid,
            AjusteMargemInferiorCm = input.AjusteMargemInferiorCm,
            CaminhoImagemVerso = input.CaminhoImagemVerso,
            PreDanfe = input.PreDanfe,
        };
    }

    /// <summary>
    /// Carrega o dataset e, se há dados de DANFE, valida os itens (presentes e com a contagem da nota) e
    /// renderiza o relatório definido pelo caller.
    /// </summary>
    public static ResultadoOperacao<GerarDanfeNt2026010Pdf.Output> GerarPdfDoDataset(
        DanfeNt2026010DataSetBase dataset, GerarDanfeNt2026010Pdf.Input input, string codigoRelatorio)
    {
        // Loading must come first, because TemDadosDeDanfe, QuantidadeItensDaNota and Itens are
        // read only after a successful Carregar. A load failure returns its error unchanged.
        ResultadoOperacao<DanfeNt2026010DataSetBase> resultadoDoCarregamento = dataset.Carregar();
        if (resultadoDoCarregamento.Status != StatusOperacao.SUCESSO)
        {
            return ResultadoOperacao<GerarDanfeNt2026010Pdf.Output>.Falha(resultadoDoCarregamento.Erro);
        }

        if (!dataset.TemDadosDeDanfe)
        {
            return ErrosMonitorImpressaoDanfe.Falha<GerarDanfeNt2026010Pdf.Output>(
                "E0020",
                ErrosMonitorImpressaoDanfe.Mensagem("E0020", ("%mensagem", ErrosMonitorImpressaoDanfe.NotaSemDadosDeDanfeDoRetrato(input.NumOrd))));
        }

        // The zero-item check runs before the count comparison because a note with 0 items and an
        // empty Itens list would pass that comparison (0 == 0) and render an empty DANFE.
        if (dataset.QuantidadeItensDaNota == 0)
        {
            return ErrosMonitorImpressaoDanfe.Falha<GerarDanfeNt2026010Pdf.Output>(
                "E0024",
                ErrosMonitorImpressaoDanfe.Mensagem("E0024", ("%mensagem", $"A nota {input.NumOrd} não tem itens: falha ao gerar o DANFE (itens não encontrados, deve ser reimpressa).")));
        }

        // For example, a note with QuantidadeItensDaNota 5 whose dataset loaded 4 items fails with
        // E000C, saying the note has 5 items and the DANFE would carry 4.
        if (dataset.Itens.Count != dataset.QuantidadeItensDaNota)
        {
            return ErrosMonitorImpressaoDanfe.Falha<GerarDanfeNt2026010Pdf.Output>(
                "E000C",
                ErrosMonitorImpressaoDanfe.Mensagem("E000C", ("%mensagem", $"Quantidade de itens divergente na nota {input.NumOrd}: a nota tem {dataset.QuantidadeItensDaNota} e o DANFE levaria {dataset.Itens.Count} (deve ser reimpressa).")));
        }

        // Rendering starts only after all the data checks have passed.
        ResultadoOperacao<byte[]> resultadoDoPdf = _RenderizarPdf(dataset, input);
        if (resultadoDoPdf.Status != StatusOperacao.SUCESSO)
        {
            return ResultadoOperacao<GerarDanfeNt2026010Pdf.Output>.Falha(resultadoDoPdf.Erro);
        }

        var output = new GerarDanfeNt2026010Pdf.Output
        {
            Pdf = resultadoDoPdf.Resultado,
            CodigoRelatorio = codigoRelatorio,
            QuantidadeItens = dataset.Itens.Count,
        };
        return ResultadoOperacao<GerarDanfeNt2026010Pdf.Output>.Sucesso(output);
    }

    /// <summary>Compila o relatório e dispara o renderizador injetado, que entrega o PDF byte[].</summary>
    private static ResultadoOperacao<byte[]> _RenderizarPdf(Dataset dataset, GerarDanfeNt2026010Pdf.Input input)
    {
        // The dataset is compiled into a Jasper report in the DLL environment, using the
        // renderer's template and work folders. The injected renderer then turns the GUID this
        // returns into PDF bytes.
        ResultadoOperacao<GerarRelatorioJasper<Dataset>.Output> resultadoDaCompilacao = new GerarRelatorioJasper<Dataset>().@_(new GerarRelatorioJasper<Dataset>.Input
        {
            Dataset = dataset,
            Ambiente = Ambiente.DLL,
            DiretorioDosModelos = input.Renderizador.DiretorioDosModelos,
            PastaDeTrabalho = input.Renderizador.PastaDeTrabalho,
        });
        // A failed compilation stops here and its error is returned, so the renderer is never
        // called.
        if (resultadoDaCompilacao.Status != StatusOperacao.SUCESSO)
        {
            return ResultadoOperacao<byte[]>.Falha(resultadoDaCompilacao.Erro);
        }

        return input.Renderizador.RenderizarPdf(resultadoDaCompilacao.Resultado.GUIDRelatorio);
    }

    /// <summary>Input: NumOrd + Modelo + FilialOid + opções; Renderizador = IRenderizadorDeRelatorio.</summary>
    public record Input
    {
        /// <summary>
        /// Must be greater than zero; the existence query and the dataset both use it to identify
        /// the note.
        /// </summary>
        public int NumOrd { get; set; }
        public ModeloDanfe Modelo { get; set; }
        /// <summary>
        /// Must be greater than zero under this class's validation, though the front/back class
        /// does not check it.
        /// </summary>
        public int FilialOid { get; set; }
        public int CasasDecimaisQuantidade { get; set; }
        public int CasasDecimaisValorUnitario { get; set; }
        public byte[]? Logotipo { get; set; }
        public int TipoLogotipo { get; set; }
        public bool DestacarDescontoPorItem { get; set; }
        /// <summary>Caminho da imagem do verso (<c>CAMINHO_ARQ_INFO_VERSO_DANFE</c>); null se não houver verso.</summary>
        public string? CaminhoImagemVerso { get; set; }
        public string Origem { get; set; }
        public int UsuarioOid { get; set; }
        /// <summary>Ajuste fino da margem inferior, em centímetros.</summary>
        public decimal AjusteMargemInferiorCm { get; set; }
        public bool PreDanfe { get; set; }
        /// <summary>
        /// Must be non-null and have non-blank DiretorioDosModelos and PastaDeTrabalho. It is used
        /// for the compilation and for the final RenderizarPdf call.
        /// </summary>
        public IRenderizadorDeRelatorio Renderizador { get; set; }
    }

    /// <summary>Output: Pdf (PDF gerado) + CodigoRelatorio (do leiaute escolhido) + QuantidadeItens.</summary>
    public record Output
    {
        public byte[]? Pdf { get; set; }
        public string? CodigoRelatorio { get; set; }
        /// <summary>
        /// Set from Itens.Count when a PDF is produced.
        /// </summary>
        public int QuantidadeItens { get; set; } = 0;
    }
}
