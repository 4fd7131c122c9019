/*
 * Prints PDF files by running an external executable once per job and waiting for it to exit.
 * Print takes a slot from a shared semaphore, then starts the process the factory builds from the
 * options' arguments and waits under a time limit. On timeout it kills the process tree and throws
 * TimeoutException. The slot is released in finally whether the job ends, fails or times out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Enterprise.PDFtoPrinter
{
    /// <summary>
    /// Imprime PDF chamando o utilitário PDFtoPrinter.exe (Windows), que fica na pasta do
    /// executável. Cada impressão é um processo; <paramref name="maxConcurrentPrintings"/> limita
    /// quantos rodam ao mesmo tempo, e o processo que passa do tempo limite é encerrado.
    /// </summary>
    public class PDFtoPrinterPrinter : IPrinter
    {
        public const string UtilName = "PDFtoPrinter.exe";

        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(1);

        private readonly SemaphoreSlim _semaphore;
        private readonly IProcessFactory _processFactory;
        private readonly string _utilPath;

        public PDFtoPrinterPrinter(int maxConcurrentPrintings = 1, IProcessFactory processFactory = null, string utilPath = null)
        {
            // Math.Max keeps at least one slot, so 0 or a negative count still allows one printing
            // at a time.
            _semaphore = new SemaphoreSlim(Math.Max(1, maxConcurrentPrintings));
            _processFactory = processFactory ?? new SystemProcessFactory();
            // With no explicit path, the executable is looked up in the application's base
            // directory.
            _utilPath = utilPath ?? Path.Combine(AppContext.BaseDirectory, UtilName);
        }

        public async Task Print(PrintingOptions options, TimeSpan? timeout = null)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            // Both checks run before waiting on the semaphore, so a missing executable fails at
            // once without holding a slot.
            if (!File.Exists(_utilPath))
                throw new FileNotFoundException($"{UtilName} não encontrado.", _utilPath);

            var limite = timeout ?? DefaultTimeout;
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                using var process = _processFactory.Create(_utilPath, options);
                process.Start();

                // The token starts counting only after Start, so the one-minute default limits the
                // process's run, not the time spent waiting for a slot.
                using var cancelamento = new CancellationTokenSource(limite);
                try
                {
                    await process.WaitForExitAsync(cancelamento.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Errors from Kill are swallowed so the TimeoutException is the one reported;
                    // a 90-second limit shows as "90 s" in the message.
                    try { process.Kill(entireProcessTree: true); } catch (Exception) { }
                    throw new TimeoutException($"A impressão de '{options.FilePath}' em '{options.PrinterName}' excedeu {limite.TotalSeconds:0} s.");
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }

    /// <summary>Cria o processo do PDFtoPrinter.exe, sem janela.</summary>
    public class SystemProcessFactory : IProcessFactory
    {
        /// <summary>
        /// Shell execution is off and no window is created, so the utility runs as a hidden child
        /// process with the arguments from ObterArgumentos.
        /// </summary>
        public Process Create(string executablePath, PrintingOptions options) =>
            new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = executablePath,
                    Arguments = options.ObterArgumentos(),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                }
            };
    }
}
