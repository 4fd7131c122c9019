using Enterprise.PDFtoPrinter;
using DradeLia.Wpf.Infra;
using DradeLia.Wpf.ViewModels;

namespace DradeLia.Wpf.Impressao;

/// <summary>
/// Prints a DANFE PDF to a Windows queue. A PDF with any landscape page goes page by page through
/// the page printer; any other PDF goes through PDFtoPrinter from a temporary file.
/// </summary>
public sealed class ImpressorDeDanfe : IImpressorDeDanfe
{
    private readonly IPrinter _impressora;
    private readonly string _pastaTemporaria;

    /// <summary>Tempo máximo por via.</summary>
    public static readonly TimeSpan TempoLimitePadrao = TimeSpan.FromMinutes(1);

    private readonly TimeSpan _tempoLimite;
    private readonly ILogDoMonitor _log;
    private readonly IAbridorDePdf _abridor;
    private readonly IImpressoraDePaginas _impressoraDePaginas;

    /// <summary>Resolução usada ao imprimir página por página os PDFs com páginas em paisagem.</summary>
    public const int DpiDaPaisagem = 300;
    private readonly IListadorDeImpressoras? _listador;

    public ImpressorDeDanfe(
        string pastaTemporaria,
        ILogDoMonitor? log = null,
        IPrinter? impressora = null,
        TimeSpan? tempoLimite = null,
        IAbridorDePdf? abridor = null,
        IImpressoraDePaginas? impressoraDePaginas = null,
        IListadorDeImpressoras? listador = null)
    {
        _listador = listador;
        _abridor = abridor ?? new AbridorDePdfWinRt();
        _impressoraDePaginas = impressoraDePaginas ?? new ImpressoraDePaginasGdi();
        _pastaTemporaria = pastaTemporaria;
        _log = log ?? LogNulo.Instancia;
        _impressora = impressora ?? new PDFtoPrinterPrinter();
        _tempoLimite = tempoLimite ?? TempoLimitePadrao;
    }

    /// <summary>Nome sem barra invertida nem ponto, ou seja, que não é caminho nem compartilhamento.</summary>
    public static bool NomeSimples(string impressora) => NomeDeImpressora.Simples(impressora);

    public ResultadoDaImpressao Imprimir(byte[] pdf, string impressora, int vias, bool aceitaImpressoraPadrao = true)
    {
        if (pdf is null || pdf.Length == 0) return ResultadoDaImpressao.Falha("PDF vazio.");
        if (string.IsNullOrWhiteSpace(impressora)) return ResultadoDaImpressao.Falha("Impressora não informada.");
        // A copy count of zero or less prints one copy instead of failing.
        if (vias < 1) vias = 1;

        // A conferência só existe quando há com o que comparar: sem listador (testes, usos sem UI)
        // a fila é passada adiante como veio.
        string? impressoraDaNota = null; // o que a nota trazia, quando foi outra coisa
        string? usada = null;      // o que vai chamar a via de fato

        // Only a simple name may fall back to the Windows default when it is not listed. Paths and
        // shares are reported as not found.
        if (!ImpressoraExiste(impressora))
        {
            // A null default also ends in not found. This covers no listador, no default and a
            // failed query.
            var padrao = aceitaImpressoraPadrao && NomeSimples(impressora) ? ObterPadrao() : null;
            if (padrao is not null)
            {
                _log.Aviso($"Impressora '{impressora.Trim()}' não encontrada; usada a impressora padrão '{padrao}'.");
                impressoraDaNota = impressora.Trim();
                usada = padrao;
            }
            else return ResultadoDaImpressao.ImpressoraNaoEncontrada(impressora.Trim(), null);
        }

        var resultado = ImprimirNaFila(pdf, usada ?? impressora, vias);
        // A failed print returns its own failure. The fallback is reported only when printing
        // succeeded.
        if (!resultado.Sucesso || impressoraDaNota is null) return resultado;
        return ResultadoDaImpressao.OkNaImpressoraPadrao(impressoraDaNota, usada!);
    }

    /// <summary>
    /// Confere, contra as filas que o Windows lista agora, o nome que a nota traz — sem distinção entre
    /// maiúsculas e minúsculas. Se a lista não pôde ser lida, a impressora é dada por existente.
    /// </summary>
    private bool ImpressoraExiste(string impressora)
    {
        // Without a listador every name is accepted, so the default fallback never happens.
        if (_listador is null) return true;
        try
        {
            return _listador.Listar().Any(n => string.Equals(n, impressora.Trim(), StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            _log.Aviso("Não foi possível listar as impressoras instaladas (" + ex.Message + "); seguindo sem a conferência.");
            // A listing failure must not block printing, so the name is passed on unchecked.
            return true;
        }
    }

    /// <summary>
    /// Impressora padrão do Windows, ou <c>null</c> quando não há nenhuma ou a consulta falha.
    /// </summary>
    private string? ObterPadrao()
    {
        try
        {
            var padrao = _listador?.ObterPadrao();
            return string.IsNullOrWhiteSpace(padrao) ? null : padrao.Trim();
        }
        catch (Exception ex)
        {
            _log.Aviso("Não foi possível obter a impressora padrão do Windows (" + ex.Message + ").");
            return null;
        }
    }

    /// <summary>
    /// Envio pela fila do Windows. <paramref name="impressora"/> chega sempre já resolvida — o nome da nota
    /// quando ela existe e a impressora padrão nos outros casos.
    /// </summary>
    private ResultadoDaImpressao ImprimirNaFila(byte[] pdf, string impressora, int vias)
    {
        // Null comes back only when the PDF could not be analysed or has no landscape page. A
        // failure in the page-by-page path is returned as is, with no retry through PDFtoPrinter.
        var direta = ImprimirPaisagemPorPaginas(pdf, impressora, vias);
        if (direta is not null) return direta; // sem paisagem ou PDF não analisado: segue-se pelo PDFtoPrinter

        string? caminho = null;
        try
        {
            Directory.CreateDirectory(_pastaTemporaria);
            // A fresh GUID per job keeps concurrent jobs from overwriting each other's file.
            caminho = Path.Combine(_pastaTemporaria, $"danfe_{Guid.NewGuid():N}.pdf");
            File.WriteAllBytes(caminho, pdf);

            for (var via = 1; via <= vias; via++)
            {
                var cronometro = System.Diagnostics.Stopwatch.StartNew();
                _impressora.Print(new PrintingOptions(impressora, caminho), _tempoLimite).GetAwaiter().GetResult();
                cronometro.Stop();
                _log.Info($"Via {via}/{vias} enviada para '{impressora}' em {cronometro.ElapsedMilliseconds} ms.");

                // The limit is checked only after the call returns. A copy that took at least the
                // limit stops the remaining copies and is reported as a failure.
                if (cronometro.Elapsed >= _tempoLimite)
                    return ResultadoDaImpressao.Falha(
                        $"A impressão da via {via} excedeu {_tempoLimite.TotalSeconds:0} s e foi interrompida.");
            }
            return ResultadoDaImpressao.Ok();
        }
        catch (Exception ex)
        {
            return ResultadoDaImpressao.Falha(TextosDaImpressao.FalhaAoEnviar(ex.Message));
        }
        finally
        {
            if (caminho is not null)
            {
                // Runs on success, failure and timeout. A delete failure is only logged, so it
                // never changes the result.
                try { File.Delete(caminho); }
                catch (Exception ex) { _log.Aviso($"Não foi possível apagar {caminho}: {ex.Message}"); }
            }
        }
    }

    private ResultadoDaImpressao? ImprimirPaisagemPorPaginas(byte[] pdf, string impressora, int vias)
    {
        IDocumentoPdf documento;
        try { documento = _abridor.Abrir(pdf); }
        catch (Exception ex)
        {
            _log.Aviso($"Não foi possível analisar o PDF para decidir a orientação ({ex.Message}); seguindo pelo PDFtoPrinter.");
            return null; // cai no caminho pelo PDFtoPrinter
        }

        using (documento)
        {
            // A single landscape page sends the whole document through the page printer at
            // DpiDaPaisagem.
            if (!documento.Paginas.Any(p => p.Paisagem)) return null;

            try
            {
                for (var via = 1; via <= vias; via++)
                {
                    var cronometro = System.Diagnostics.Stopwatch.StartNew();
                    _impressoraDePaginas.Imprimir(impressora, documento, DpiDaPaisagem);
                    cronometro.Stop();
                    _log.Info($"Via {via}/{vias} (paisagem, {documento.Paginas.Count} pág., {DpiDaPaisagem} dpi) enviada para '{impressora}' em {cronometro.ElapsedMilliseconds} ms.");
                }
                return ResultadoDaImpressao.Ok();
            }
            catch (Exception ex)
            {
                return ResultadoDaImpressao.Falha(TextosDaImpressao.FalhaAoEnviar(ex.Message));
            }
        }
    }
}
