/*
 * Runs the embedded Java jar as a child process for one report, passing it the R_<guid> folder,
 * waits up to TempoLimite, then reads the PDF the jar left in that folder. Running processes are
 * kept in a set under a lock so Dispose can kill them, and once disposed no new render starts.
 * Each failure, including an exception, comes back as a failed ResultadoOperacao with code E0000
 * instead of being thrown.
 */
using System.Diagnostics;
using System.IO;
using DradeLia.Wpf.Infra;
using Enterprise;
using Enterprise.UseCases.Relatorios;

namespace DradeLia.Wpf.Relatorios;

/// <summary>
/// Renderiza o PDF do relatório na própria estação, com o Java e o jar do JasperReports
/// embarcados. O caso de uso prepara a pasta <c>R_&lt;guid&gt;</c> dentro de
/// <see cref="PastaDeTrabalho"/> (modelos .jrxml, dados, <c>codigo</c> e <c>nomeArquivo</c>); aqui o
/// jar é chamado com essa pasta e o PDF que ele deixa nela é devolvido.
/// </summary>
public sealed class RenderizadorLocal : IRenderizadorDeRelatorio, IDisposable
{
    private readonly OpcoesDoRenderizadorLocal _opcoes;
    private readonly ILogDoMonitor _log;
    /// <summary>
    /// Guards both _emAndamento and _descartado, so a process cannot start after Dispose has taken
    /// its snapshot of the set.
    /// </summary>
    private readonly object _trava = new();
    private readonly HashSet<Process> _emAndamento = new();
    private bool _descartado;

    public RenderizadorLocal(OpcoesDoRenderizadorLocal opcoes, ILogDoMonitor? log = null)
    {
        _opcoes = opcoes;
        _log = log ?? LogNulo.Instancia;
    }

    public string DiretorioDosModelos => _opcoes.DiretorioDosModelos;

    public string PastaDeTrabalho => _opcoes.PastaDeTrabalho;

    public ResultadoOperacao<byte[]> RenderizarPdf(string guidRelatorio)
    {
        // A missing folder is reported before Java is launched or any directory is created.
        var pasta = Path.Combine(PastaDeTrabalho, "R_" + guidRelatorio);
        if (!Directory.Exists(pasta))
            return Falha($"Pasta de trabalho do relatório não encontrada: {pasta}.");

        try
        {
            // The tmp folder has to exist because it is handed to the JVM as java.io.tmpdir below.
            Directory.CreateDirectory(Path.Combine(_opcoes.DiretorioDoJava, "tmp"));
            Directory.CreateDirectory(Path.Combine(_opcoes.DiretorioDoJava, "logs"));

            // UseShellExecute must be false for the output and error streams to be redirected.
            var inicio = new ProcessStartInfo
            {
                FileName = _opcoes.CaminhoDoJava,
                WorkingDirectory = _opcoes.DiretorioDoJava,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // ArgumentList passes each entry as a separate argument, so paths with spaces arrive
            // whole. The JVM option must come before -jar, and the folder after the jar is the
            // jar's own argument.
            inicio.ArgumentList.Add("-Djava.io.tmpdir=" + Path.Combine(_opcoes.DiretorioDoJava, "tmp"));
            inicio.ArgumentList.Add("-jar");
            inicio.ArgumentList.Add(_opcoes.CaminhoDoJar);
            inicio.ArgumentList.Add(pasta);

            var cronometro = Stopwatch.StartNew();
            using var processo = new Process { StartInfo = inicio };
            lock (_trava)
            {
                // The flag check, Start and registration share one lock: Dispose either sees this
                // process in the set or this call refuses to start.
                if (_descartado)
                    return Falha("O renderizador foi encerrado.");
                processo.Start();
                _emAndamento.Add(processo);
            }

            try
            {
                // Both streams are drained while the process runs; reading them only after exit
                // could stall a child that fills a pipe buffer.
                var saida = processo.StandardOutput.ReadToEndAsync();
                var erros = processo.StandardError.ReadToEndAsync();
                if (!processo.WaitForExit(_opcoes.TempoLimite))
                {
                    // On timeout the whole process tree is killed, and a failed kill is ignored.
                    // The stream tasks are left unawaited on this path.
                    try { processo.Kill(entireProcessTree: true); } catch (Exception) { }
                    return Falha($"O renderizador não terminou em {_opcoes.TempoLimite.TotalSeconds:0} s.");
                }
                processo.WaitForExit();

                // The elapsed time includes JVM startup, not only rendering.
                _log.Info($"Renderizador: relatório {guidRelatorio} em {cronometro.ElapsedMilliseconds} ms (código {processo.ExitCode}).");
                if (processo.ExitCode != 0)
                    return Falha($"O renderizador terminou com o código {processo.ExitCode}: {Resumo(erros.Result, saida.Result)}");
            }
            finally
            {
                // Runs on success, timeout and exception alike, so the set only ever holds live
                // renders.
                lock (_trava) _emAndamento.Remove(processo);
            }

            // Reached only after a zero exit code.
            var pdf = LocalizarPdf(pasta);
            if (pdf is null)
                return Falha($"O renderizador não gerou o PDF em {pasta}.");

            return ResultadoOperacao<byte[]>.Sucesso(File.ReadAllBytes(pdf));
        }
        catch (Exception ex)
        {
            _log.Erro("Falha ao executar o renderizador de relatórios.", ex);
            return Falha("Falha ao executar o renderizador: " + ex.Message);
        }
    }

    /// <summary>O PDF com o nome gravado em <c>nomeArquivo</c>, ou o mais recente da pasta.</summary>
    private static string? LocalizarPdf(string pasta)
    {
        // nomeArquivo holds a base name without extension: a file containing DANFE_123 leads to
        // R_<guid>\DANFE_123.pdf. An empty name or a missing PDF falls through to the search.
        var arquivoDoNome = Path.Combine(pasta, "nomeArquivo");
        if (File.Exists(arquivoDoNome))
        {
            var nome = File.ReadAllText(arquivoDoNome).Trim();
            var esperado = Path.Combine(pasta, nome + ".pdf");
            if (nome.Length > 0 && File.Exists(esperado))
                return esperado;
        }

        // Searches subfolders too and picks the newest PDF by last write time; null when the
        // folder has none.
        return Directory.EnumerateFiles(pasta, "*.pdf", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTime)
            .FirstOrDefault();
    }

    private static string Resumo(string erros, string saida)
    {
        // Prefers stderr and falls back to stdout when stderr is blank, then keeps at most 500
        // characters: a 1200-character trace is cut to its first 500.
        var texto = (string.IsNullOrWhiteSpace(erros) ? saida : erros).Trim();
        return texto.Length > 500 ? texto[..500] : texto;
    }

    private static ResultadoOperacao<byte[]> Falha(string mensagem) =>
        ResultadoOperacao<byte[]>.Falha(new ErroSistema { CodigoErro = "E0000", Mensagem = mensagem });

    /// <summary>Encerra as renderizações ainda em andamento.</summary>
    public void Dispose()
    {
        List<Process> processos;
        // The flag and snapshot are taken under the lock, but the kills run outside it, so a slow
        // Kill does not hold up the finally block in RenderizarPdf.
        lock (_trava)
        {
            _descartado = true;
            processos = _emAndamento.ToList();
        }

        foreach (var processo in processos)
        {
            try { processo.Kill(entireProcessTree: true); } catch (Exception) { }
        }
    }
}
