namespace DradeLia.Wpf.Infra;

/// <summary>
/// Limpeza por data dos temporários do monitor (padrão: 2 dias) e dos logs (padrão:
/// 30 dias). Só apaga o que passou da retenção, nunca apaga o log com a data de hoje e
/// NUNCA interrompe o aplicativo por falha de I/O.
/// </summary>
public sealed class LimpadorDeTemporarios
{
    /// <summary>Padrão da diretiva DIASPARAEXCLUIRARQUIVOSTEMP (muConfigNFe.ini).</summary>
    public const int DiasPadraoDosTemporarios = 2;

    /// <summary>Padrão da diretiva DIASPARAEXCLUIRLOGS (muConfigNFe.ini).</summary>
    public const int DiasPadraoDosLogs = 30;

    /// <summary>Limite defensivo do ini: mais que isso é erro de digitação e usa o padrão.</summary>
    public const int MaximoDeDias = 3650;

    /// <summary>Falhas detalhadas no log por rodada — o resumo traz a contagem e exemplos.</summary>
    private const int MaximoDeFalhasNoLog = 5;

    private readonly PastasDoAplicativo _pastas;
    private readonly ILogDoMonitor _log;
    /// <summary>
    /// The clock is injectable, so retention can be checked against a fixed time.
    /// </summary>
    private readonly Func<DateTime> _agora;

    public LimpadorDeTemporarios(PastasDoAplicativo pastas, ILogDoMonitor? log = null, Func<DateTime>? agora = null)
    {
        _pastas = pastas;
        _log = log ?? LogNulo.Instancia;
        // Local time, matching the LastWriteTime values compared against it.
        _agora = agora ?? (() => DateTime.Now);
    }

    /// <summary>
    /// Diretriz inválida (0 ou negativa) usa o padrão, NUNCA 0 — zero apagaria
    /// hoje e ontem. Valor acima de <see cref="MaximoDeDias"/> também cai no padrão.
    /// </summary>
    public static int DiasOuPadrao(int dias, int padrao) =>
        dias is < 1 or > MaximoDeDias ? padrao : dias;

    /// <param name="diasTemporarios">DIASPARAEXCLUIRARQUIVOSTEMP (padrão 2)</param>
    /// <param name="diasLogs">DIASPARAEXCLUIRLOGS (padrão 30)</param>
    /// <param name="incluirTmpDoJava">Limpa também a pasta tmp do diretório do Java.</param>
    public ResultadoDaLimpeza Executar(int diasTemporarios, int diasLogs, bool incluirTmpDoJava)
    {
        // Declared outside the try, so an interruption still returns what was already deleted.
        var total = ResultadoDaLimpeza.Vazio;
        try
        {
            diasTemporarios = DiasOuPadrao(diasTemporarios, DiasPadraoDosTemporarios);
            diasLogs = DiasOuPadrao(diasLogs, DiasPadraoDosLogs);
            // Example: with 2 days, anything last written more than 48 hours before now is
            // eligible.
            DateTime limiteDosTemporarios = _agora().AddDays(-diasTemporarios);
            DateTime limiteDosLogs = _agora().AddDays(-diasLogs);
            var falhasDetalhadas = new List<string>();

            total = total.Somar(ApagarPastas(_pastas.TrabalhoDosRelatorios, "R_*", limiteDosTemporarios, falhasDetalhadas));
            total = total.Somar(ApagarArquivos(_pastas.PdfsTemporarios, "*.pdf", limiteDosTemporarios, falhasDetalhadas, ehLog: false));
            if (incluirTmpDoJava)
                total = total.Somar(ApagarArquivos(Path.Combine(_pastas.DiretorioDoJava, "tmp"), "*", limiteDosTemporarios, falhasDetalhadas, ehLog: false));

            total = total.Somar(ApagarArquivos(_pastas.Logs, "monitor-*.log", limiteDosLogs, falhasDetalhadas, ehLog: true));
            // Logs do Java ficam na pasta logs do diretório do Java.
            total = total.Somar(ApagarArquivos(Path.Combine(_pastas.DiretorioDoJava, "logs"), "*.log", limiteDosLogs, falhasDetalhadas, ehLog: true));

            if (total.ApagouAlgo)
                _log.Info($"Limpeza de temporários: {total.Pastas} pasta(s) e {total.Arquivos} arquivo(s) apagados ({total.Bytes / 1024 / 1024} MB); retenção {diasTemporarios} dia(s) para temporários e {diasLogs} para logs.");
            if (total.Falhas > 0)
                _log.Aviso($"Limpeza de temporários: {total.Falhas} item(ns) não apagado(s) (em uso ou sem permissão; a próxima rodada tenta de novo). Exemplos: {string.Join(" | ", falhasDetalhadas.Take(MaximoDeFalhasNoLog))}");
        }
        catch (Exception ex)
        {
            _log.Aviso("Limpeza de temporários interrompida: " + ex.Message);
        }

        return total;
    }

    /// <summary>
    /// Pasta R_* é apagada pela DATA do item mais novo dentro dela — nunca só pela do
    /// próprio diretório.
    /// </summary>
    private ResultadoDaLimpeza ApagarPastas(string pasta, string padrao, DateTime limite, List<string> falhas)
    {
        int pastas = 0;
        int arquivos = 0;
        int falhasLocais = 0;
        long bytes = 0;
        try
        {
            if (!Directory.Exists(pasta))
                return ResultadoDaLimpeza.Vazio;

            // The listing is materialized before anything is deleted, so deleting does not change
            // the enumeration in progress.
            foreach (string subPasta in Directory.EnumerateDirectories(pasta, padrao).ToList())
            {
                try
                {
                    // Any file or subfolder written inside the retention period keeps the whole
                    // folder.
                    if (DataDoItemMaisRecente(subPasta) >= limite)
                        continue;

                    (int itens, long conteudo) = Medir(subPasta);
                    Directory.Delete(subPasta, recursive: true);
                    pastas++;
                    arquivos += itens;
                    bytes += conteudo;
                }
                catch (Exception ex)
                {
                    // One failed folder is counted and the loop continues with the next.
                    falhasLocais++;
                    falhas.Add(Path.GetFileName(subPasta) + ": " + ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            // The folder itself could not be listed. This counts as one failure.
            falhasLocais++;
            falhas.Add(pasta + ": " + ex.Message);
        }

        return new ResultadoDaLimpeza(pastas, arquivos, bytes, falhasLocais);
    }

    private ResultadoDaLimpeza ApagarArquivos(string pasta, string padrao, DateTime limite, List<string> falhas, bool ehLog)
    {
        int arquivos = 0;
        int falhasLocais = 0;
        long bytes = 0;
        try
        {
            if (!Directory.Exists(pasta))
                return ResultadoDaLimpeza.Vazio;

            // Names are matched against today's date in yyyy-MM-dd form.
            string diaDoLogAtual = _agora().ToString("yyyy-MM-dd");
            foreach (string caminho in Directory.EnumerateFiles(pasta, padrao).ToList())
            {
                try
                {
                    var info = new FileInfo(caminho);
                    // Files written on or after the limit are kept.
                    if (info.LastWriteTime >= limite)
                        continue;

                    // Log com a data de hoje no nome fica para a próxima rodada.
                    if (ehLog && info.Name.Contains(diaDoLogAtual, StringComparison.Ordinal))
                        continue;

                    long tamanho = info.Length;
                    if (info.IsReadOnly) // somente leitura impediria o Delete
                        info.IsReadOnly = false;
                    info.Delete();
                    arquivos++;
                    bytes += tamanho;
                }
                catch (Exception ex)
                {
                    falhasLocais++;
                    falhas.Add(Path.GetFileName(caminho) + ": " + ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            falhasLocais++;
            falhas.Add(pasta + ": " + ex.Message);
        }

        // This method never deletes folders, so the folder count is 0.
        return new ResultadoDaLimpeza(0, arquivos, bytes, falhasLocais);
    }

    private static DateTime DataDoItemMaisRecente(string pasta)
    {
        // Starts from the folder's own time, so an empty folder is judged by that time.
        DateTime maisRecente = Directory.GetLastWriteTime(pasta);
        foreach (FileSystemInfo item in new DirectoryInfo(pasta).EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
            if (item.LastWriteTime > maisRecente)
                maisRecente = item.LastWriteTime;
        return maisRecente;
    }

    private static (int Itens, long Bytes) Medir(string pasta)
    {
        int itens = 0;
        long bytes = 0;
        // Counts files only. Subfolders are deleted but do not add to the count.
        foreach (FileInfo arquivo in new DirectoryInfo(pasta).EnumerateFiles("*", SearchOption.AllDirectories))
        {
            itens++;
            bytes += arquivo.Length;
        }
        return (itens, bytes);
    }
}
