/*
 * Keeps a local copy of the MuDbTools console program up to date. It fetches a version string
 * published at a base URL and compares it with the version stamped on the installed file. When
 * nothing is installed, or the comparison finds the published version newer, it downloads a zip,
 * replaces the install directory with its contents and, outside Windows, marks the program
 * executable. Every path, file name and URL comes from the same operating-system check. The entry
 * method `_` runs the check and then the download, blocks on each HTTP task, and turns any
 * exception into a failed result.
 */
using System.IO;
using System.IO.Compression;
using Flurl.Http;
using Enterprise.Logging;
using Enterprise.Utils;
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;

namespace Enterprise.MuDbTools
{
    public class BaixarOuAtualizarMuDbTools
    {
        public static string PATH_MU_DB_TOOLS = "C:\\TrabalhoWeb\\Enterprise\\MuDbTools";
        /// <summary>
        /// Evaluated once, when the class is first used, under the current user's local application
        /// data folder.
        /// </summary>
        public static string PATH_MU_DB_TOOLS_LINUX = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mudbtools");

        private static bool EhWindows =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public static string DiretorioInstalacao()
        {
            return EhWindows ? PATH_MU_DB_TOOLS : PATH_MU_DB_TOOLS_LINUX;
        }

        public static string NomeExecutavel()
        {
            return EhWindows ? "MuDbTools.exe" : "MuDbTools";
        }

        public static string CaminhoDoExecutavel()
        {
            return Path.Combine(DiretorioInstalacao(), NomeExecutavel());
        }

        private static string UrlBase()
        {
            // Both URLs end in a slash because callers append a file name directly.
            return EhWindows
                ? "http://download.galraro.com.br/MuDbTools/"
                : "http://download.galraro.com.br/MuDbTools/linux/";
        }

        private Log log = new Log(nameof(BaixarOuAtualizarMuDbTools));

        /// <summary>
        /// Empty record, so a successful result carries no data.
        /// </summary>
        public record Output;

        public ResultadoOperacao<Output> _()
        {
            try
            {
                if (_VersaoBaixadaMuDbToolsEstaDesatualizada())
                {
                    log.Info("Versão baixada do MuDbTools está desatualizada. Baixando nova versão.");
                    _BaixarMuDbTools();
                }
                return ResultadoOperacao<Output>.Sucesso();
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        public bool _VersaoBaixadaMuDbToolsEstaDesatualizada()
        {
            Func<string> obterUltimaVersaoOnline = () =>
            {
                // Wait blocks the calling thread, and an HTTP or network failure is thrown here.
                // Trim strips surrounding whitespace, such as a trailing newline in the text file.
                var task = (UrlBase() + "ultima-versao-mudbtools.txt").GetAsync().ReceiveString();
                task.Wait();
                return task.Result?.Trim();
            };

            Func<string> obterVersaoBaixada = () =>
            {
                // On Windows the version is read from the .exe itself; elsewhere it is read from
                // the .dll beside the extension-less program.
                string caminho = EhWindows
                    ? CaminhoDoExecutavel()
                    : Path.Combine(DiretorioInstalacao(), "MuDbTools.dll");
                if (!File.Exists(caminho)) return null;
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(caminho).ProductVersion;
            };

            var ultimaVersaoOnline = obterUltimaVersaoOnline();
            var versaoBaixada = obterVersaoBaixada();

            // When no installed version is found, the comparison is skipped. Otherwise only a
            // comparison result of exactly 1 triggers a download, and any other result keeps the
            // installed copy. The online version is fetched first, so a failed fetch throws even
            // when nothing is installed.
            var desatualizado = string.IsNullOrEmpty(versaoBaixada) ||
                CompararVersaoSemantica._(ultimaVersaoOnline, versaoBaixada) == 1;

            if (desatualizado)
            {
                log.Info("Versão atual do MuDbTools: " + versaoBaixada);
                log.Info("Versão mais recente do MuDbTools: " + ultimaVersaoOnline);
            }

            return desatualizado;
        }

        public void _BaixarMuDbTools()
        {
            // Despite its name, this is the install directory, which is wiped below.
            string dirTempPath = DiretorioInstalacao();

            string zipFileName = "MuDbToolsConsole.zip";
            string downloadUrl = UrlBase() + zipFileName;
            log.Info("Baixando " + downloadUrl);

            var downloadTask = downloadUrl.GetAsync().ReceiveStream();
            downloadTask.Wait();
            Stream responseStream = downloadTask.Result;

            // The whole download goes to a fixed name in the system temp folder, overwriting any
            // earlier file, before the install is touched, so a failed download leaves the old
            // copy in place.
            string tempZipPath = Path.Combine(Path.GetTempPath(), zipFileName);
            using (var fileStream = File.Create(tempZipPath))
            {
                responseStream.CopyTo(fileStream);
            }

            // The old install must go first because ExtractToDirectory throws when a file it would
            // write already exists.
            if (Directory.Exists(dirTempPath))
            {
                Directory.Delete(dirTempPath, true);
            }

            Directory.CreateDirectory(dirTempPath);

            log.Info("Extraindo " + zipFileName + " para " + dirTempPath);
            using (var archive = ZipFile.OpenRead(tempZipPath))
            {
                archive.ExtractToDirectory(dirTempPath);
            }
            // Reached only after extraction succeeds; an exception leaves the zip in the temp
            // folder.
            File.Delete(tempZipPath);

            if (!EhWindows)
            {
                _TornarExecutavel(CaminhoDoExecutavel());
            }
        }

        /// <summary>
        /// Runs chmod directly, without a shell, passing the path as a single argument, and waits
        /// for it to exit. Failures are only logged, so the download still counts as a success.
        /// </summary>
        private void _TornarExecutavel(string caminho)
        {
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "/bin/chmod",
                    ArgumentList = { "+x", caminho },
                    UseShellExecute = false
                };
                var processo = System.Diagnostics.Process.Start(psi);
                processo?.WaitForExit();
            }
            catch (Exception ex)
            {
                log.Error("Falha ao aplicar chmod +x em " + caminho + ": " + ex.Message);
            }
        }
    }
}
