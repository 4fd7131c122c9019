/*
 * Tests the administration routes and the program's --executarScript mode. Shell tools such as the
 * script runner, MuDbTools and ssh are replaced by small scripts written to the temp folder. PATH
 * or configuration environment variables are pointed at those scripts and restored in finally
 * blocks. The variables are process-wide, so the class sits in the "ambiente" collection, whose
 * members xUnit does not run in parallel with each other.
 */
using System.Diagnostics;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Sistema;
using Enterprise.Web;
using Enterprise.Web.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Tests.ETL;

/// <summary>Rotas de administração (scripts shell, MuDllRest) e o modo --executarScript do servidor.</summary>
[Collection("ambiente")]
public class AdministracaoEScriptTests
{
    /// <summary>
    /// User 55 is refused before the script is looked up. User 10 passes the user check and fails
    /// only because the script file is absent here, so the two messages tell the checks apart.
    /// </summary>
    [Fact]
    public async Task GerenciarReutilizacaoDeOidsRodaOScriptDoServidorSoParaUsuariosPermitidos()
    {
        // O script fica em /executar-gerenciar-reutilizacao-de-oids.sh no servidor; aqui ele não existe.
        var negado = await new OidsController().ExecutarGerenciamentoReutilizacao(new UsuarioLogado { OidUsuario = 55 });
        var semScript = await new OidsController().ExecutarGerenciamentoReutilizacao(new UsuarioLogado { OidUsuario = 10 });

        Assert.Contains("Usuário não autorizado", ((ErroSistema)Assert.IsType<BadRequestObjectResult>(negado).Value).Mensagem);
        Assert.Contains("Script não encontrado", ((ErroSistema)Assert.IsType<BadRequestObjectResult>(semScript).Value).Mensagem);
    }

    /// <summary>
    /// Exit code 0 maps to SUCESSO and exit code 3 to ERRO. The failing case writes to stderr, so
    /// the assert searches both captured streams.
    /// </summary>
    [Theory]
    [InlineData("echo limpo; exit 0", true, "limpo")]
    [InlineData("echo falhou >&2; exit 3", false, "falhou")]
    public void ScriptShellDevolveSaidaECodigo(string conteudo, bool sucesso, string saida)
    {
        // The Guid in the name keeps runs from overwriting each other's script, and the trailing
        // newline ends the last shell line.
        string script = Path.Combine(Path.GetTempPath(), $"admin-{Guid.NewGuid():N}.sh");
        File.WriteAllText(script, conteudo + "\n");

        var resultado = new ExecutarScriptShell().Executar(script, 1, new List<int> { 1, 10 });

        Assert.Equal(sucesso ? StatusOperacao.SUCESSO : StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(saida, resultado.Resultado.SaidaPadrao + resultado.Resultado.SaidaErro);
    }

    // MuDbTools: a versão publicada só é baixada quando é maior que a instalada.
    [Fact]
    public void MuDbTools_VersaoComPartesDeVariosDigitos_ComparaParteAParte()
    {
        // Parts compare as numbers, so 10 > 9 in the second part decides and the result is 1. As
        // plain text "1.10.0" would sort first, and the third part, 0 against 150, is never
        // reached.
        Assert.Equal(1, Enterprise.Utils.CompararVersaoSemantica._("1.10.0", "1.9.150"));
    }

    // MuDbTools: o nome do banco com espaço chega como um argumento só, rodando aqui ou via SSH.
    [Fact]
    public void MuDbTools_NomeDoBancoComEspaco_ChegaComoUmArgumentoSo()
    {
        string pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"mudbtools-{Guid.NewGuid():N}")).FullName;
        string ferramenta = Path.Combine(pasta, "MuDbTools");
        // The fake tool prints every argument inside brackets, so argument boundaries show in the
        // output. "Banco Loja" appears as one [Banco Loja], and the absence of [] shows the
        // trailing empty entry is not passed on.
        File.WriteAllText(ferramenta, "#!/bin/sh\nprintf '[%s]' \"$@\"\n");
        string ssh = Path.Combine(pasta, "ssh");
        // The fake ssh prints only its last argument, which is where the remote command line ends
        // up.
        File.WriteAllText(ssh, "#!/bin/sh\nfor a; do linha=$a; done; printf '%s' \"$linha\"\n");
        File.SetUnixFileMode(ferramenta, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        File.SetUnixFileMode(ssh, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH");
        // Set before the local call so ExecutarComando runs the fake tool instead of any installed
        // one.
        Environment.SetEnvironmentVariable("MUDBTOOLS_PATH_LINUX", ferramenta);
        try
        {
            var local = new Enterprise.MuDbTools.ExecutarComando()._("restaurar", new() { "-nome", "Banco Loja", "" });

            // With these set the same call goes through ssh. Host, user and key only need values,
            // because the fake ssh ignores them.
            Environment.SetEnvironmentVariable("RESTAURAR_BANCO_VIA_SSH", "S");
            Environment.SetEnvironmentVariable("HOST_SSH", "servidor");
            Environment.SetEnvironmentVariable("USUARIO_SSH", "usuario");
            Environment.SetEnvironmentVariable("CHAVE_SSH", "chave");
            // Prepending the temp folder makes the fake ssh the first one found on PATH.
            Environment.SetEnvironmentVariable("PATH", pasta + Path.PathSeparator + path);
            var viaSsh = new Enterprise.MuDbTools.ExecutarComando()._("restaurar", new() { "-nome", "Banco Loja", "" });

            Assert.Equal("[restaurar][-nome][Banco Loja]", local.Resultado.Saida);
            // Over ssh the command travels as one string, so each argument is single-quoted to
            // keep Banco Loja as one word. The executable path is built from PATH_MU_DB_TOOLS_MT.
            Assert.Equal(Path.Combine(Enterprise.MuDbTools.ExecutarComando.PATH_MU_DB_TOOLS_MT, "MuDbTools.exe") + " restaurar  '-nome' 'Banco Loja'", viaSsh.Resultado.Saida);
        }
        finally
        {
            // Restores PATH and clears the variables so later tests in the collection see the
            // original environment.
            Environment.SetEnvironmentVariable("PATH", path);
            foreach (var variavel in new[] { "MUDBTOOLS_PATH_LINUX", "RESTAURAR_BANCO_VIA_SSH", "HOST_SSH", "USUARIO_SSH", "CHAVE_SSH" })
                Environment.SetEnvironmentVariable(variavel, null);
        }
    }

    [Fact]
    public async Task MuDllRestSemEnderecoConfiguradoNaoEstaDisponivel()
    {
        // Clearing the address makes the controller treat MuDllRest as not configured.
        Environment.SetEnvironmentVariable("MU_DLL_REST_API_ADDRESS", null);
        AmbienteDeTeste.NovoBancoSqlite();
        using var db = new ObterDBContext().Obter();

        var resposta = await new MuDllRestController(db, new TransactionContext()).ValidarDisponibilidadeMuDllRest();

        Assert.Contains("não configurados", ((ErroSistema)Assert.IsType<BadRequestObjectResult>(resposta).Value).Mensagem);
    }

    [Fact]
    public void ExecutarScriptRodaCodigoCSharpComAsDllsDaPastaDoPrograma()
    {
        string saida = Path.Combine(Path.GetTempPath(), $"script-{Guid.NewGuid():N}.txt");
        string script = Path.Combine(Path.GetTempPath(), $"script-{Guid.NewGuid():N}.csx");
        // The // dll line makes the script runner load Enterprise.dll, which the "carregando DLL"
        // assert checks. The $$ raw string interpolates {{saida}} while single braces stay literal
        // C#.
        File.WriteAllText(script, $$"""
            // dll Enterprise.dll
            var assinatura = Enterprise.Web.Seguranca.EtlAssinaturaHeadersFactory.CalcularAssinatura("segredo", "POST", "/api/ETL/pessoa", "", "corpo", "1700000000", "n1", "empresa");
            System.IO.File.WriteAllText(@"{{saida}}", assinatura);
            """);

        // O modo --executarScript do programa, como o README o chama.
        var inicio = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // ArgumentList passes each element as its own argument, so spaces in temp paths need no
        // quoting.
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Enterprise.dll"), "--executarScript", script }) inicio.ArgumentList.Add(arg);
        using var processo = Process.Start(inicio)!;
        string mensagens = processo.StandardError.ReadToEnd() + processo.StandardOutput.ReadToEnd();
        // Waits up to 120 000 ms, so a hung script fails the test instead of blocking it.
        Assert.True(processo.WaitForExit(120_000));

        // The collected output becomes the failure message when the exit code is not 0. The
        // signature the script wrote must then equal the one computed in this process with the
        // same arguments.
        Assert.True(processo.ExitCode == 0, mensagens);
        Assert.Contains("carregando DLL Enterprise.dll", mensagens);
        Assert.Equal(
            Enterprise.Web.Seguranca.EtlAssinaturaHeadersFactory.CalcularAssinatura("segredo", "POST", "/api/ETL/pessoa", "", "corpo", "1700000000", "n1", "empresa"),
            File.ReadAllText(saida));
    }
}
