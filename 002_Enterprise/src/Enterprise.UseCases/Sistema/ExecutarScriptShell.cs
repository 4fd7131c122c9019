/*
 * Runs a bash script given by path after checking the name, the caller's permission and that the
 * file exists, then wraps the exit code and the trimmed stdout and stderr in a ResultadoOperacao.
 * Executar validates first and only then starts the process. Any thrown exception, from validation
 * or from starting the process, is turned into an error result by the shared exception helper.
 */
using System.Diagnostics;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Sistema;

/// <summary>
/// Executa um script bash localizado no servidor e retorna a saída padrão e erros.
/// Uso futuro: rotinas administrativas (backup, etc) protegidas por autenticação.
/// </summary>

public class ExecutarScriptShell
{
    public ResultadoOperacao<ExecutarScriptShellOutput> Executar(string nomeScript, int oidUsuarioLogado, List<int> oidsUsuariosPermitidos)
    {
        try{
            ResultadoValidacao<string> resultadoValidacoes = _ExecutarValidacoes(nomeScript, oidUsuarioLogado, oidsUsuariosPermitidos);
            if (!resultadoValidacoes.DadosValidos)
            {
                // A failed validation returns status ERRO with code E000A, and its message puts
                // the validation text into the %mensagem slot.
                return new ResultadoOperacao<ExecutarScriptShellOutput>
                {
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema{
                            CodigoErro = ErrosEnterprise.E000A.ToString(),
                            Mensagem = new Enterprise.UseCases.Erros.ObterMensagemErro().Executar(ErrosEnterprise.E000A.ToString(), new Dictionary<string, string>{{"%mensagem", resultadoValidacoes.Mensagem}})
                        }
                };
            }

            var resultado = _ExecutarScript(nomeScript);

            return resultado;
        }catch(Exception ex){
            return Utils.ObterResultadoOperacaoParaExcecao<ExecutarScriptShellOutput>.Obter(ex);
        }

    }

    private ResultadoValidacao<string> _ExecutarValidacoes(string nomeScript, int oidUsuarioLogado, List<int> oidsUsuariosPermitidos){

        PipelineValidacoes<string> pipelineValidacoes = new PipelineValidacoes<string>(nomeScript)
            .Adicionar(_ => !string.IsNullOrWhiteSpace(nomeScript), _ => "Nome do script não pode ser vazio.")
            .Adicionar(_ => oidsUsuariosPermitidos == null || oidsUsuariosPermitidos.Contains(oidUsuarioLogado), _ => "Usuário não autorizado para executar este script.")
            .Adicionar(_ => File.Exists(nomeScript), _ => "Script não encontrado.");


        return pipelineValidacoes.Executar();

    }

    private ResultadoOperacao<ExecutarScriptShellOutput> _ExecutarScript(string nomeScript)
    {


        var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                ArgumentList = { nomeScript },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            }
        };

        process.Start();

        // Stderr is drained asynchronously while stdout is read synchronously, so a script that
        // fills the stderr pipe cannot stall while this thread waits on stdout.
        var tarefaSaidaErro = process.StandardError.ReadToEndAsync();
        string saidaPadrao = process.StandardOutput.ReadToEnd();
        string saidaErro = tarefaSaidaErro.Result;
        process.WaitForExit();
        // Exit code 0 gives SUCESSO with no error. Any other code gives ERRO, yet the output with
        // the code and both streams is still filled in for the caller.
        var resultado = new ResultadoOperacao<ExecutarScriptShellOutput>
        {
            Status = process.ExitCode == 0 ? StatusOperacao.SUCESSO : StatusOperacao.ERRO,
            Resultado = new ExecutarScriptShellOutput
            {
                CodigoSaida = process.ExitCode,
                SaidaPadrao = saidaPadrao.Trim(),
                SaidaErro = saidaErro.Trim()
            },
            Erro = process.ExitCode == 0 ? null : new ErroSistema
            {
                CodigoErro = ErrosEnterprise.E000A.ToString(),
                Mensagem = "Erro ao executar o script bash."
            }
        };

        return resultado;
    }

}

public class ExecutarScriptShellOutput
{
    public int CodigoSaida { get; set; }
    public string? SaidaPadrao { get; set; }
    public string? SaidaErro { get; set; }
}
