/*
 * Runs a MuDbTools command and returns its standard output and exit code wrapped in a
 * ResultadoOperacao. The command runs either as a local child process or, when
 * RESTAURAR_BANCO_VIA_SSH is "S", on a remote host through ExecutarComandoViaSSH. Unless a Linux
 * path override is configured, the executable path is resolved first. That step refreshes the tool
 * at most once per day, using a marker file that holds today's date, and it runs before the SSH
 * decision. On a local run, each stdout line goes to OnSaidaRecebida subscribers as it arrives and
 * is also appended to the returned text. On non-Windows hosts, database settings from configenv
 * are injected into the child's environment.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using Enterprise.Logging;
using Enterprise.Utils;

namespace Enterprise.MuDbTools;

public class ExecutarComando
{
    public static string PATH_MU_DB_TOOLS = @"C:\TrabalhoWeb\Enterprise\MuDbTools";
    /// <summary>
    /// Directory on the remote host where MuDbTools.exe is expected when commands go over SSH.
    /// </summary>
    public static string PATH_MU_DB_TOOLS_MT = @"C:\Garsator\MuDbTools";

    /// <summary>
    /// Evaluated on each access. It picks the marker file location and decides whether the Linux
    /// path override and environment injection apply.
    /// </summary>
    private static bool EhWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

    /// <summary>
    /// Locally, Saida is the stdout lines joined with no separator. Over SSH, it is the trimmed
    /// remote stdout.
    /// </summary>
    public record Output
    {
        public string Saida { get; set; }
        public int CodigoRetorno { get; set; }
    }

    /// <summary>
    /// Raised once per stdout line during a local run, plus a final null when the stream closes. It
    /// is never raised for SSH runs.
    /// </summary>
    public event Action<string> OnSaidaRecebida;

    /// <summary>
    /// Exceptions thrown anywhere below, such as a missing executable at Process.Start, are turned
    /// into a failure result instead of propagating.
    /// </summary>
    public ResultadoOperacao<Output> _(string comando, List<string> argumentos = null)
    {
        try
        {
            Log log = new Log("MuDbTools.ExecutarComando");

            string saida = string.Empty;
            // On Windows this is always null. On Linux, a non-empty MUDBTOOLS_PATH_LINUX is used
            // as-is and the daily update is skipped.
            var pathMuDbToolsAntigo = EhWindows ? null : ConfigEnv.LerVariavelDoConfigEnv("MUDBTOOLS_PATH_LINUX");
            string pathDoExecutavel;

            if(!string.IsNullOrEmpty(pathMuDbToolsAntigo)){
                pathDoExecutavel = pathMuDbToolsAntigo;
            }
            else
            {
                var pathArquivoVersaoUltimaAtualizacao = EhWindows ? @"c:\temp\mudbtools.ver" : Path.Combine(Path.GetTempPath(), "mudbtools.ver");

                // Compares the file text with today's date formatted in the current culture. The
                // first call of a day runs the update, and later calls that day skip it. If the
                // update fails, the method returns before the marker is written, so the next call
                // tries again.
                if(!File.Exists(pathArquivoVersaoUltimaAtualizacao) || File.ReadAllText(pathArquivoVersaoUltimaAtualizacao) != DateTime.Now.Date.ToString()){
                    var resultadoAtualizarMuDbTools = new BaixarOuAtualizarMuDbTools()._();
                    if(resultadoAtualizarMuDbTools.Status == StatusOperacao.ERRO)
                        return ResultadoOperacao<Output>.Falha(resultadoAtualizarMuDbTools.Erro);
                    File.WriteAllText(pathArquivoVersaoUltimaAtualizacao, DateTime.Now.Date.ToString());
                }

                // Resolved on every call, whether or not the update ran.
                pathDoExecutavel = BaixarOuAtualizarMuDbTools.CaminhoDoExecutavel();
            }

            log.Debug($"Executando comando {comando} com argumentos {(argumentos == null ? "" : string.Join(" ", argumentos))}");

            // Verificar se é necessário executar o comando via SSH
            if (ConfigEnv.LerVariavelDoConfigEnv("RESTAURAR_BANCO_VIA_SSH") == "S")
            {
                // The remote path ignores the locally resolved pathDoExecutavel.
                string path_mudbtools = Path.Combine(PATH_MU_DB_TOOLS_MT, "MuDbTools.exe");
                string host = ConfigEnv.LerVariavelDoConfigEnv("HOST_SSH");
                string usuario = ConfigEnv.LerVariavelDoConfigEnv("USUARIO_SSH");
                string chavePrivada = ConfigEnv.LerVariavelDoConfigEnv("CHAVE_SSH");
                log.Debug($"Executando comando via SSH no host '{host}' com usuário '{usuario}' e chave privada em '{chavePrivada}'");
                // Cada argumento entre aspas simples, para o shell (PowerShell) do servidor remoto não interpretar o texto
                string comandoCompleto = comando + " " + (argumentos == null ? "" : " " + string.Join(" ", argumentos.Where(a => a != "").Select(a => "'" + EscaparStringPowerShell(a) + "'")));
                // The command line built above drops empty arguments and wraps each one in single
                // quotes, doubling any inner quotes. For example, restaurar with
                // ["-nome","O'Brien"] becomes "restaurar  '-nome' 'O''Brien'".
                var retornoSSH = new ExecutarComandoViaSSH()._(host, usuario, chavePrivada, comandoCompleto, path_mudbtools);
                log.Debug($"Retorno comando via SSH: {retornoSSH.Saida} (Código: {retornoSSH.CodigoRetorno})");
                // Reported as success whatever the exit code. Callers must inspect CodigoRetorno,
                // and the SSH stderr text is not carried into Output.
                return ResultadoOperacao<Output>.Sucesso(new Output
                {
                    Saida = retornoSSH.Saida,
                    CodigoRetorno = retornoSSH.CodigoRetorno
                });
            }

            Process p = new Process();

            p.StartInfo.FileName = pathDoExecutavel;
            p.StartInfo.ArgumentList.Add(comando);
            // ArgumentList hands each item to the process separately, so no quoting is needed.
            // Empty strings, which callers use for disabled flags, are removed.
            argumentos?.Where(a => a != "").ToList().ForEach(p.StartInfo.ArgumentList.Add);
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;

            if (!EhWindows)
            {
                // Only the child's environment is changed, not the current process's.
                _InjetarVariaveisConexao(p.StartInfo);
            }

            p.OutputDataReceived += (sender, args) =>
            {
                OnSaidaRecebida?.Invoke(args.Data);
                // Lines are concatenated with no separator, so "a" and "b" give "ab". The final
                // null adds nothing.
                saida += args.Data;
            };

            p.Start();
            // Async reading must start after Start. The parameterless WaitForExit then also waits
            // for the redirected output to drain, so saida is complete when it is read below.
            p.BeginOutputReadLine();
            p.WaitForExit();
            
            return ResultadoOperacao<Output>.Sucesso(new Output
            {
                Saida = saida,
                CodigoRetorno = p.ExitCode
            });
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    /// <summary>
    /// Escapa aspas simples em uma string para uso seguro em linha de comando.
    /// </summary>
    private static string EscaparStringPowerShell(string valor)
    {
        // Substituir aspas simples (') por duas aspas simples ('')
        return valor.Replace("'", "''");
    }

    /// <summary>
    /// Injeta variáveis de conexão de banco de dados no ambiente do processo a partir do .configenv
    /// </summary>
    /// <remarks>
    /// Essas variáveis têm precedência sobre o .env do MuDbTools mesmo se esse já tenha sido copiado desse .configenv
    /// </remarks>
    private static void _InjetarVariaveisConexao(ProcessStartInfo startInfo)
    {
        // Reads nine keys in one call. Those left empty are skipped when injecting below.
        var variaveis = ConfigEnv.LerVariaveisDoConfigEnv(new[] {
                "DB_HOST",
                "DB_INSTANCE",
                "DB_PORT",
                "DB_USER",
                "DB_PASSWORD",
                "MUDBTOOLS_DATA_DIR",
                "MUDBTOOLS_DATA_DIR_SQL",
                "MUDBTOOLS_CONFIG_DIR",
                "MUDBTOOLS_LOG_DIR" });

        // A non-empty DB_HOST is rewritten by _ObterEnderecoServidor using port "1433" and
        // DB_INSTANCE before injection.
        if (!string.IsNullOrEmpty(variaveis["DB_HOST"]))
            variaveis["DB_HOST"] = DB.ObterStringConexao._ObterEnderecoServidor(variaveis["DB_HOST"], "1433", variaveis["DB_INSTANCE"]);

        foreach (var variavel in variaveis)
        {
            // A set value overrides any inherited variable of the same name. An empty one leaves
            // the child's inherited or .env value in place.
            if (!string.IsNullOrEmpty(variavel.Value))
                startInfo.Environment[variavel.Key] = variavel.Value;
        }
    }
}
