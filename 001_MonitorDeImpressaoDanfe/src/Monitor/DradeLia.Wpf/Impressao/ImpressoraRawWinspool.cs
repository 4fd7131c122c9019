/*
 * Writes raw bytes to a Windows printer through the winspool API. It opens the printer, starts a
 * RAW document and a page, writes every byte, then ends the page and the document and closes the
 * handle. When the name cannot be opened but looks like a path, share or LPT/COM port, the bytes
 * are written with file I/O instead. Failures come back as ResultadoDaImpressao values carrying
 * the Win32 error text, and only error 1801 is reported as printer not found.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Impressao;

public sealed class ImpressoraRawWinspool : IImpressoraRaw
{
    /// <summary>ERROR_INVALID_PRINTER_NAME.</summary>
    private const int ErroNomeDeImpressoraInvalido = 1801;

    private readonly ILogDoMonitor _log;

    public ImpressoraRawWinspool(ILogDoMonitor? log = null)
    {
        _log = log ?? LogNulo.Instancia;
    }

    public ResultadoDaImpressao Enviar(byte[] conteudo, string impressora, string nomeDoDocumento)
    {
        if (conteudo is null || conteudo.Length == 0)
            return ResultadoDaImpressao.Falha("Conteúdo vazio.");
        if (string.IsNullOrWhiteSpace(impressora))
            return ResultadoDaImpressao.Falha("Impressora não informada.");

        // Trimmed once here so that the spooler call, the path check and every message use the
        // same name.
        impressora = impressora.Trim();

        if (!OpenPrinter(impressora, out var handle, IntPtr.Zero))
        {
            // Read right after the failed call, before any other call can overwrite the last-error
            // value.
            var erroAbertura = Marshal.GetLastWin32Error();
            if (ParecePortaOuCaminho(impressora))
            {
                _log.Aviso($"'{impressora}' não é uma impressora do spooler (erro {erroAbertura}); gravando como arquivo, porta ou compartilhamento (legado STRTOFILE).");
                return GravarComoArquivo(conteudo, impressora);
            }

            var msg = $"Impressora '{impressora}' não encontrada no spooler do Windows: {new System.ComponentModel.Win32Exception(erroAbertura).Message} (erro {erroAbertura}).";
            // Only ERROR_INVALID_PRINTER_NAME marks the printer as not found; any other error from
            // opening is a plain failure.
            if (erroAbertura != ErroNomeDeImpressoraInvalido)
                return ResultadoDaImpressao.Falha(msg);
            return ResultadoDaImpressao.ImpressoraNaoEncontrada(impressora, msg);
        }

        // These flags track which spooler calls still need their matching End call in finally.
        // Each flag is cleared before its End call, so an End that fails is not repeated there.
        var docAberto = false;
        var pageAberta = false;
        try
        {
            // A null pOutputFile sends the job to the printer's own port, and the RAW data type
            // makes the spooler pass the bytes through without driver rendering.
            var doc = new DOC_INFO_1
            {
                pDocName = string.IsNullOrWhiteSpace(nomeDoDocumento) ? "DANFE" : nomeDoDocumento,
                pOutputFile = null,
                pDatatype = "RAW"
            };

            // StartDocPrinter returns the job id, or 0 on failure; level 1 matches the DOC_INFO_1
            // layout.
            if (StartDocPrinter(handle, 1, ref doc) == 0)
                return Falha("StartDocPrinter", impressora);
            docAberto = true;
            if (!StartPagePrinter(handle)) return Falha("StartPagePrinter", impressora);
            pageAberta = true;

            if (!WritePrinter(handle, conteudo, conteudo.Length, out var escritos))
                return Falha("WritePrinter", impressora);
            // A short write counts as a failure. For example, 800 of 1000 bytes accepted gives a
            // failure that names both numbers, and finally still ends the page and the document.
            if (escritos != conteudo.Length)
                return ResultadoDaImpressao.Falha($"O spooler aceitou {escritos} de {conteudo.Length} bytes enviados para '{impressora}'.");

            pageAberta = false;
            if (!EndPagePrinter(handle)) return Falha("EndPagePrinter", impressora);
            docAberto = false;
            if (!EndDocPrinter(handle)) return Falha("EndDocPrinter", impressora);

            _log.Info($"Trabalho RAW de {conteudo.Length} bytes enviado ao spooler para '{impressora}'.");
            return ResultadoDaImpressao.Ok();
        }
        finally
        {
            // Ends whatever was started but not yet ended, page before document, then always
            // closes the handle from OpenPrinter.
            if (pageAberta) EndPagePrinter(handle);
            if (docAberto) EndDocPrinter(handle);
            ClosePrinter(handle);
        }
    }

    /// <summary>
    /// Any backslash, slash or colon matches, so \\server\share, C:\out.prn and USB: all qualify.
    /// Without those characters, only LPT or COM followed by digits matches: lpt1 does, COM alone
    /// does not.
    /// </summary>
    public static bool ParecePortaOuCaminho(string valor)
        => !string.IsNullOrWhiteSpace(valor)
           && (valor.IndexOfAny(new[] { '\\', '/', ':' }) >= 0
               || Regex.IsMatch(valor.Trim(), @"^(LPT|COM)\d+$", RegexOptions.IgnoreCase));

    private ResultadoDaImpressao GravarComoArquivo(byte[] conteudo, string destino)
    {
        try
        {
            var caminho = Path.GetFullPath(destino);
            // Devices, meaning names starting with \\.\ or LPT/COM ports, are opened because they
            // already exist. Anything else is created, which replaces an existing file's content.
            var modo = caminho.StartsWith(@"\\.\", StringComparison.Ordinal)
                       || Regex.IsMatch(destino.Trim(), @"^(LPT|COM)\d+$", RegexOptions.IgnoreCase)
                ? FileMode.Open
                : FileMode.Create;
            using var stream = new FileStream(caminho, modo, FileAccess.Write, FileShare.ReadWrite);
            stream.Write(conteudo, 0, conteudo.Length);
            stream.Flush();
            _log.Info($"Conteúdo RAW de {conteudo.Length} bytes gravado em '{caminho}'.");
            return ResultadoDaImpressao.Ok();
        }
        catch (Exception ex)
        {
            return ResultadoDaImpressao.Falha($"Não foi possível gravar em '{destino}': {ex.Message}");
        }
    }

    /// <summary>
    /// Must run right after the failing winspool call, so the last-error value still belongs to
    /// that call.
    /// </summary>
    private static ResultadoDaImpressao Falha(string chamada, string impressora)
    {
        var erro = Marshal.GetLastWin32Error();
        return ResultadoDaImpressao.Falha($"{chamada} falhou para '{impressora}': {new System.ComponentModel.Win32Exception(erro).Message} (erro {erro}).");
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DOC_INFO_1
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string pDocName;
        [MarshalAs(UnmanagedType.LPWStr)] public string? pOutputFile;
        [MarshalAs(UnmanagedType.LPWStr)] public string pDatatype;
    }

    [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

    [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int StartDocPrinter(IntPtr hPrinter, int level, ref DOC_INFO_1 pDocInfo);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool StartPagePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndPagePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndDocPrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool ClosePrinter(IntPtr hPrinter);
}
