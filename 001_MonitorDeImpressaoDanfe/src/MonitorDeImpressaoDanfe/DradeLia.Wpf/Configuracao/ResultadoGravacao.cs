using System.IO;
using System.Text.Json;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Configuracao;

/// <summary>Resultado da gravação do arquivo INI.</summary>
public sealed record ResultadoGravacao(bool Sucesso, string Mensagem, bool Elevou = false);

/// <summary>Aciona a janela de permissão do Windows (UAC).</summary>
public sealed class ElevadorUac : IElevador
{
    public int ExecutarComoAdministrador(string argumentos)
    {
        // Without the executable's path the program cannot relaunch itself.
        var caminho = Environment.ProcessPath ?? throw new InvalidOperationException("Caminho do executável desconhecido.");

        var inicio = new System.Diagnostics.ProcessStartInfo
        {
            FileName        = caminho,
            Arguments       = argumentos,
            UseShellExecute = true,          // necessário para o verbo de elevação
            Verb            = "runas",       // dispara o prompt de UAC
            WindowStyle     = System.Diagnostics.ProcessWindowStyle.Hidden,
        };

        try
        {
            using var processo = System.Diagnostics.Process.Start(inicio) ?? throw new InvalidOperationException("Não foi possível iniciar o processo elevado.");
            // Waiting for exit lets the child's exit code report whether the elevated write
            // worked.
            processo.WaitForExit();
            return processo.ExitCode;
        }
        catch (System.ComponentModel.Win32Exception e) when (e.NativeErrorCode == 1223)
        {
            // Usuário recusou a permissão na janela do UAC
            throw new OperationCanceledException("A elevação foi recusada.", e);
        }
    }
}

/// <summary>Grava o INI, elevando ao administrador quando necessário.</summary>
public sealed class GravadorDeConfiguracao : IGravadorDeConfiguracao
{
    private readonly IElevador _elevador;
    private readonly string _caminhoPadrao;

    public GravadorDeConfiguracao(IElevador? elevador = null, string caminhoPadrao = @"C:\Windows\muconfignfe.ini")
    {
        _elevador = elevador ?? new ElevadorUac();
        _caminhoPadrao = caminhoPadrao;
    }

    public ResultadoGravacao Gravar(string caminho, DadosDeConfiguracao dados, int indiceDoMonitor)
    {
        try
        {
            // Tenta gravar diretamente. No caminho padrão, exige administrador:
            // a exceção leva ao reenvio elevado.
            EscritorMuConfigNfe.Gravar(caminho, dados, indiceDoMonitor);
            return new ResultadoGravacao(true, "Configuração gravada.");
        }
        catch (ConfiguracaoInvalidaException e)
        {
            return new ResultadoGravacao(false, e.Message);
        }
        catch (UnauthorizedAccessException)
        {
            // Full paths are compared ignoring case, so a relative path or different casing of the
            // default file still counts as the default.
            var ehOCaminhoPadrao = string.Equals(
                Path.GetFullPath(caminho), Path.GetFullPath(_caminhoPadrao),
                StringComparison.OrdinalIgnoreCase);

            // Only the default file triggers the UAC prompt. Any other path just reports the
            // missing permission.
            if (!ehOCaminhoPadrao)
            {
                return new ResultadoGravacao(false, $"Sem permissão para gravar em {caminho}.");
            }

            return GravarElevado(dados, indiceDoMonitor);
        }
        catch (IOException e)
        {
            return new ResultadoGravacao(false, $"Não foi possível gravar o arquivo: {e.Message}");
        }
    }

    /// <summary>
    /// Reexecuta o próprio programa como administrador, passando os valores em
    /// Base64. Só o processo elevado escreve — um único prompt de UAC.
    /// </summary>
    private ResultadoGravacao GravarElevado(DadosDeConfiguracao dados, int indiceDoMonitor)
    {
        try
        {
            var codigoDeSaida = _elevador.ExecutarComoAdministrador(
                $"{AplicadorElevado.Argumento} {AplicadorElevado.Codificar(dados, indiceDoMonitor)}");

            // Elevou is true even when the write fails, so the caller knows the prompt was shown.
            return codigoDeSaida == 0
                ? new ResultadoGravacao(true, "Configuração gravada (com permissão de administrador).", Elevou: true)
                : new ResultadoGravacao(false, $"A gravação como administrador falhou (código {codigoDeSaida}).", Elevou: true);
        }
        catch (OperationCanceledException)
        {
            return new ResultadoGravacao(false, "Gravação cancelada: a permissão de administrador não foi concedida.", Elevou: true);
        }
    }

    /// <summary>Indica se o processo atual já roda como administrador.</summary>
    public static bool EhAdministrador()
    {
        using var identidade = System.Security.Principal.WindowsIdentity.GetCurrent();
        var principal = new System.Security.Principal.WindowsPrincipal(identidade);
        return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
    }
}

/// <summary>Tratamento do argumento interno usado após a elevação.</summary>
public static class AplicadorElevado
{
    public const string Argumento = "--aplicar-configuracao";

    public static string Codificar(DadosDeConfiguracao dados, int indiceDoMonitor)
    {
        // Base64 of UTF-8 JSON keeps the whole payload as one argument with no spaces or quotes to
        // escape.
        var carga = new Carga(indiceDoMonitor, dados);
        var json = JsonSerializer.Serialize(carga);
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
    }

    /// <summary>
    /// Grava a configuração a partir do argumento Base64. Retorna 0 em caso
    /// de sucesso, para ser usado como código de saída do processo elevado.
    /// </summary>
    public static int Executar(string base64, string caminhoPadrao = @"C:\Windows\muconfignfe.ini")
    {
        try
        {
            var json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            var carga = JsonSerializer.Deserialize<Carga>(json);

            // A null payload or a monitor index outside 1 to MaximoDeMonitores is rejected with
            // exit code 2, the same code as invalid data.
            if (carga is null || carga.Indice is < 1 or > InstanciaUnica.MaximoDeMonitores)
            {
                return 2;
            }

            EscritorMuConfigNfe.Gravar(caminhoPadrao, carga.Dados, carga.Indice);
            return 0;
        }
        catch (ConfiguracaoInvalidaException)
        {
            return 2;
        }
        catch (Exception)
        {
            return 1;
        }
    }

    private sealed record Carga(int Indice, DadosDeConfiguracao Dados);
}
