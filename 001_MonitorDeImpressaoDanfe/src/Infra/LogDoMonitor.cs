using System;
using System.IO;
using System.Text;

namespace DradeLia.Wpf.Infra
{
    /// <summary>
    /// Registra os passos do monitor em um arquivo à parte, na pasta de logs do aplicativo.
    ///
    /// O arquivo leva a data e o número do processo no nome, de modo que cada execução
    /// escreve no seu próprio arquivo.
    ///
    /// E nunca atrapalha a impressão: qualquer erro ao gravar é engolido.
    /// </summary>
    public sealed class LogDoMonitor : ILogDoMonitor
    {
        private readonly string _pasta;
        private readonly object _trava = new();
        /// <summary>
        /// The process id in the file name keeps two instances running on the same day from
        /// appending to the same file.
        /// </summary>
        private readonly int _pid = Environment.ProcessId;

        /// <summary>A pasta de logs que este aplicativo usa.</summary>
        public string PastaDeLog => _pasta;

        public LogDoMonitor(string pasta)
        {
            _pasta = pasta;
        }

        /// <summary>O arquivo desta execução.</summary>
        public string CaminhoDoArquivoAtual =>
            Path.Combine(_pasta, $"monitor-{DateTime.Now:yyyy-MM-dd}-pid{_pid}.log");

        /// <inheritdoc />
        public void Info(string mensagem) => Escrever("INFO", mensagem);

        /// <inheritdoc />
        public void Aviso(string mensagem) => Escrever("WARN", mensagem);

        /// <inheritdoc />
        public void Erro(string mensagem, Exception? excecao = null)
            => Escrever("ERROR", excecao is null ? mensagem : $"{mensagem}{Environment.NewLine}{excecao}");

        private void Escrever(string nivel, string mensagem)
        {
            try
            {
                // The lock only orders threads in this process. Other processes write to their own
                // files.
                lock (_trava)
                {
                    // The folder is created on every write, so it comes back if it is deleted
                    // while the monitor runs.
                    Directory.CreateDirectory(_pasta);
                    var linha = $"{nivel} {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {mensagem}{Environment.NewLine}";
                    File.AppendAllText(CaminhoDoArquivoAtual, linha, Encoding.UTF8);
                }
            }
            catch
            {
                // o suporte pode não ter permissão de escrita nesta pasta. O monitor segue.
            }
        }

        /// <summary>Apaga arquivos mais velhos que <paramref name="dias"/>, para a pasta não crescer pra sempre.</summary>
        public void LimparAntigos(int dias = LimpadorDeTemporarios.DiasPadraoDosLogs)
        {
            try
            {
                if (!Directory.Exists(_pasta)) return;
                // Only files named monitor-*.log are removed, judged by last write time. This
                // includes other processes' files once they have been idle longer than dias.
                foreach (var arq in Directory.GetFiles(_pasta, "monitor-*.log"))
                    if (File.GetLastWriteTime(arq) < DateTime.Now.AddDays(-dias)) File.Delete(arq);
            }
            catch
            {
            }
        }
    }
}
