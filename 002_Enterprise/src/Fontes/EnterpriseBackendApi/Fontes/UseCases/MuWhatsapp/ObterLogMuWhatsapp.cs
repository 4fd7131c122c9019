/*
 * Returns the tail of a MuWhatsapp log file from a mounted directory, either the most recently
 * written "app.logg*" file or one named by the caller, optionally narrowed to lines containing a
 * case-insensitive substring. Executar clamps the line count, resolves and checks the directory,
 * lists the candidate files newest first and picks one. It then hands reading to
 * LerFinalDoArquivo, which caps both the bytes loaded and the lines kept and reports through its
 * out flag whether anything was dropped. Each failure, including a caught exception, becomes an
 * error result built by Erro instead of being thrown.
 */
using Enterprise.Utils;
using System.Text;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class ObterLogMuWhatsapp
    {
        private const string CaminhoPadrao = "/var/log/muwhatsapp";
        private const int LinhasPadrao = 500;
        private const int LinhasMaximo = 5000;
        /// <summary>
        /// Caps how much of the file tail is loaded into memory at 8 MiB (8,388,608 bytes),
        /// separately from the line limit, so a huge log never gets read whole.
        /// </summary>
        private const int BytesMaximoLeitura = 8 * 1024 * 1024;

        public ResultadoOperacao<LogMuWhatsappOutput> Executar(int linhas = LinhasPadrao, string filtro = null, string arquivo = null)
        {
            try
            {
                // Zero or negative counts fall back to 500, and counts above 5000 are clamped, so
                // a request for 20000 lines reads 5000.
                if (linhas <= 0) linhas = LinhasPadrao;
                if (linhas > LinhasMaximo) linhas = LinhasMaximo;

                // The environment value wins when it is not blank; otherwise the default mount
                // point is used.
                string caminhoLog = Env._("MU_WHATSAPP_LOG_PATH");
                if (string.IsNullOrWhiteSpace(caminhoLog)) caminhoLog = CaminhoPadrao;

                if (!Directory.Exists(caminhoLog))
                {
                    return Erro($"O diretorio de log do MuWhatsapp nao esta acessivel neste container ({caminhoLog}). " +
                        "Isso e configuracao de implantacao, nao falha do MuWhatsapp: o diretorio de log do MuWhatsapp precisa " +
                        "estar montado no container do Enterprise em modo leitura. No docker-compose do Enterprise, acrescentar em " +
                        "volumes: '<caminho do compose do muWhatsapp>/log:/var/log/muwhatsapp:ro'. Para apontar outro caminho, definir MU_WHATSAPP_LOG_PATH.");
                }

                // Sorting by last write time makes the first entry the most recently written file,
                // which is the one read when no file name is given.
                var arquivos = Directory.GetFiles(caminhoLog, "app.logg*")
                    .Select(caminho => new FileInfo(caminho))
                    .OrderByDescending(informacao => informacao.LastWriteTimeUtc)
                    .ToList();

                if (!arquivos.Any())
                {
                    return Erro($"O diretorio {caminhoLog} esta acessivel, mas nao ha nenhum arquivo 'app.logg*' nele. " +
                        "Verificar se o MuWhatsapp esta com 'file' na lista de logger do config.ts e se o volume aponta para o diretorio certo.");
                }

                // A requested name must match one of the listed files exactly apart from case, so
                // a path or a name outside the "app.logg*" pattern yields null and the error
                // below, which lists the available names.
                FileInfo arquivoSelecionado = string.IsNullOrWhiteSpace(arquivo)
                    ? arquivos.First()
                    : arquivos.FirstOrDefault(informacao => informacao.Name.Equals(arquivo, StringComparison.OrdinalIgnoreCase));

                if (arquivoSelecionado == null)
                {
                    return Erro($"O arquivo '{arquivo}' nao existe em {caminhoLog}. " +
                        $"Disponiveis: {string.Join(", ", arquivos.Select(c => c.Name))}.");
                }

                // The filter runs after the tail is cut, so the result holds the matches among the
                // last N lines, not the last N matching lines.
                var linhasLidas = LerFinalDoArquivo(arquivoSelecionado, linhas, out bool truncado);

                if (!string.IsNullOrWhiteSpace(filtro))
                {
                    linhasLidas = linhasLidas
                        .Where(linha => linha.IndexOf(filtro, StringComparison.OrdinalIgnoreCase) >= 0)
                        .ToList();
                }

                return new ResultadoOperacao<LogMuWhatsappOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = new LogMuWhatsappOutput
                    {
                        Arquivo = arquivoSelecionado.Name,
                        ModificadoEm = arquivoSelecionado.LastWriteTimeUtc,
                        TamanhoBytes = arquivoSelecionado.Length,
                        LinhasRetornadas = linhasLidas.Count,
                        Truncado = truncado,
                        Filtro = filtro,
                        ArquivosDisponiveis = arquivos.Select(c => c.Name).ToList(),
                        Conteudo = string.Join("\n", linhasLidas)
                    }
                };
            }
            catch (Exception excecao)
            {
                return Erro("Erro ao ler o log do MuWhatsapp: " + excecao.Message);
            }
        }

        /// <summary>
        /// Opens with FileShare.ReadWrite so the log can be read while the writing process still
        /// holds it open. The out flag is set when bytes were skipped at the start or when lines
        /// beyond the requested count were dropped.
        /// </summary>
        private List<string> LerFinalDoArquivo(FileInfo arquivo, int linhas, out bool truncado)
        {
            truncado = false;

            using (var stream = new FileStream(arquivo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                long posicaoInicial = stream.Length;
                if (posicaoInicial > BytesMaximoLeitura)
                {
                    posicaoInicial = BytesMaximoLeitura;
                    truncado = true;
                }

                // Seeking back by the chosen length starts at offset 0 for a small file; for a 20
                // MiB file it starts 8 MiB before the end, at 12 MiB.
                stream.Seek(-posicaoInicial, SeekOrigin.End);

                var buffer = new byte[posicaoInicial];
                // A single Read may return fewer bytes than the buffer holds, so only the lidos
                // bytes it reports are decoded.
                int lidos = stream.Read(buffer, 0, buffer.Length);
                string texto = Encoding.UTF8.GetString(buffer, 0, lidos);

                // CRLF is folded to LF before splitting; a file ending in a newline yields a final
                // empty element, which counts as one of the returned lines.
                var linhasTodas = texto.Replace("\r\n", "\n").Split('\n');

                // When reading started mid-file, the first piece is most likely the end of a cut
                // line, so it is skipped; a single piece is kept so the result is not emptied.
                int indicePrimeiraCompleta = (truncado && linhasTodas.Length > 1) ? 1 : 0;
                var linhasCompletas = new List<string>();
                for (int i = indicePrimeiraCompleta; i < linhasTodas.Length; i++)
                {
                    linhasCompletas.Add(linhasTodas[i]);
                }

                // Keeps only the last requested lines: with 700 lines and a limit of 500, the
                // first 200 are skipped and the flag is set.
                if (linhasCompletas.Count > linhas)
                {
                    truncado = true;
                    linhasCompletas = linhasCompletas.Skip(linhasCompletas.Count - linhas).ToList();
                }

                return linhasCompletas;
            }
        }

        /// <summary>
        /// Every failure in this class shares code E000C and differs only by message.
        /// </summary>
        private ResultadoOperacao<LogMuWhatsappOutput> Erro(string mensagem)
        {
            return new ResultadoOperacao<LogMuWhatsappOutput>
            {
                Status = StatusOperacao.ERRO,
                Resultado = null,
                Erro = new ErroSistema
                {
                    CodigoErro = "E000C",
                    Mensagem = mensagem
                }
            };
        }

        /// <summary>
        /// LinhasRetornadas counts lines after filtering; ArquivosDisponiveis is in newest-first
        /// order; Conteudo joins the lines with LF.
        /// </summary>
        public record LogMuWhatsappOutput
        {
            public string Arquivo { get; set; }
            public DateTime? ModificadoEm { get; set; }
            public long TamanhoBytes { get; set; }
            public int LinhasRetornadas { get; set; }
            public bool Truncado { get; set; }
            public string Filtro { get; set; }
            public List<string> ArquivosDisponiveis { get; set; }
            public string Conteudo { get; set; }
        }
    }
}
