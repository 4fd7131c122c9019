/*
 * Runs one command on a remote host through the local ssh client with key-file authentication and
 * returns trimmed stdout, trimmed stderr and the exit code. Errors do not propagate: any exception
 * while starting or reading the process yields CodigoRetorno -1 and the exception message.
 */
using System;
using System.Diagnostics;
using Enterprise.Logging;

namespace Enterprise.MuDbTools;

/// <summary>
/// Classe responsável por executar comandos via SSH usando a linha de comando do SSH.
/// </summary>
public class ExecutarComandoViaSSH
{
    /// <summary>
    /// The defaults keep Saida and MensagemErro as empty strings rather than null when a stream
    /// produces nothing.
    /// </summary>
    public record RetornoSSH
    {
        public string Saida { get; set; } = "";
        public int CodigoRetorno { get; set; } = 0;
        public string MensagemErro { get; set; } = string.Empty;
    }

    public RetornoSSH _(string hostname, string username, string privateKeyPath, string command, string executavel)
    {
        var log = new Log("MuDbTools.ExecutarComandoViaSSH");
        log.Debug($"Executando comando via SSH: {command} no host {hostname} com usuário {username}");
        RetornoSSH retorno = new();
        try
        {
            // Construir o comando SSH (certifique-se de que o "ssh" está disponível no sistema)
            log.Debug($"Comando SSH gerado: ssh -i \"{privateKeyPath}\" {username}@{hostname} \"{executavel} {command}\"");

            // Executar o ssh diretamente, sem passar por um shell local
            var processStartInfo = new ProcessStartInfo
            {
                FileName = "ssh",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            processStartInfo.ArgumentList.Add("-i");
            processStartInfo.ArgumentList.Add(privateKeyPath);
            processStartInfo.ArgumentList.Add($"{username}@{hostname}");
            // The executable and command travel as one argument. The remote shell splits it, which
            // is why ExecutarComando pre-quotes each argument.
            processStartInfo.ArgumentList.Add($"{executavel} {command}");

            var process = new Process { StartInfo = processStartInfo };
            log.Debug("Iniciando o processo SSH...");
            process.Start();

            // Ler a saída padrão e o erro
            var tarefaErro = process.StandardError.ReadToEndAsync();
            // stderr is read asynchronously while stdout is read synchronously, so a full stderr
            // pipe cannot block the child while stdout is still being drained.
            string output = process.StandardOutput.ReadToEnd();
            // Blocks until the remote side closes stderr.
            string error = tarefaErro.Result;

            // Both streams are already at end-of-file here, so this only collects the exit code.
            process.WaitForExit();
            log.Debug($"Código de saída do processo: {process.ExitCode}");
            retorno.CodigoRetorno = process.ExitCode;

            // Exibir o resultado
            if(!string.IsNullOrEmpty(output))
            {
                // Trimming removes the trailing newline, so a single-line answer such as "1" comes
                // back bare.
                retorno.Saida = output.Trim();
                retorno.CodigoRetorno = process.ExitCode;
                log.Debug("Saída padrão do comando: " + retorno.Saida);
            }
            if (!string.IsNullOrEmpty(error))
            {
                retorno.MensagemErro = error.Trim();
                retorno.CodigoRetorno = process.ExitCode;
                log.Error("Erro retornado pelo comando: " + retorno.MensagemErro);
            }

            if (process.ExitCode == 0)
            {
                log.Debug("Comando executado com sucesso.");
            }
            else
            {
                log.Error($"Comando executado com falha. Código de saída: {process.ExitCode}");
            }
        }
        catch (Exception ex)
        {
            // Replaces any exit code already stored when the failure happens after the process
            // started.
            retorno.CodigoRetorno = -1;
            retorno.MensagemErro = ex.Message;
            log.Error("Erro ao executar comando SSH: " + ex.Message);
        }
        return retorno;
    }
}
