using System;
using System.Diagnostics;
using System.IO;

namespace DradeLia.Wpf.Infra
{
    /// <summary>
    /// Abre uma pasta no Explorer do Windows. A pasta é criada se ainda não existe; uma falha
    /// vai para o log e nunca derruba o monitor.
    /// </summary>
    public sealed class AbridorDePastaNoExplorer
    {
        private readonly ILogDoMonitor _log;

        public AbridorDePastaNoExplorer(ILogDoMonitor? log = null)
        {
            _log = log ?? LogNulo.Instancia;
        }

        public bool Abrir(string pasta)
        {
            try
            {
                Directory.CreateDirectory(pasta);
                using var processo = Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = $"\"{pasta}\"",
                    UseShellExecute = true,
                });
                return true;
            }
            catch (Exception ex)
            {
                _log.Aviso($"Não foi possível abrir a pasta '{pasta}': {ex.Message}");
                return false;
            }
        }
    }
}
