namespace DradeLia.Wpf.Infra;

/// <summary>
/// Liga e desliga o início do monitor com o Windows (RN-30): grava o comando do executável
/// com o argumento da bandeja e, fora do caminho padrão, também o caminho do ini.
/// </summary>
public sealed class InicioComWindows
{
    /// <summary>Argumento que mantém o monitor na bandeja ao iniciar com o Windows.</summary>
    public const string Argumento = "--iniciar-na-bandeja";

    private readonly IRepositorioDeInicializacao _repositorio;
    private readonly string _caminhoDoExecutavel;
    private readonly string _caminhoDoIni;

    public InicioComWindows(IRepositorioDeInicializacao repositorio, string caminhoDoExecutavel, string caminhoDoIni)
    {
        _repositorio = repositorio;
        _caminhoDoExecutavel = caminhoDoExecutavel;
        _caminhoDoIni = caminhoDoIni;
    }

    /// <summary>
    /// O monitor está registrado para iniciar com o Windows? Qualquer comando não vazio conta;
    /// falha de leitura do registro conta como desligado.
    /// </summary>
    public bool Ativo
    {
        // Any non-blank value counts as on, even one pointing to another executable.
        get
        {
            try { return !string.IsNullOrWhiteSpace(_repositorio.LerComando()); }
            catch (Exception) { return false; }
        }
    }

    /// <summary>Comando que <see cref="Definir"/> grava para o caminho atual do ini.</summary>
    public string ComandoEsperado()
    {
        // Example: exe C:\App\m.exe with ini D:\cfg\x.ini gives "C:\App\m.exe"
        // --iniciar-na-bandeja --config "D:\cfg\x.ini", with both paths quoted.
        string comando = $"\"{_caminhoDoExecutavel}\" {Argumento}";
        // Only this exact path, ignoring case, omits --config. Any other spelling of the same file
        // adds it.
        if (!string.Equals(_caminhoDoIni, @"C:\Windows\muconfignfe.ini", StringComparison.OrdinalIgnoreCase))
            comando += $" --config \"{_caminhoDoIni}\"";
        return comando;
    }

    /// <summary>
    /// Liga (grava o comando quoted do executável) ou desliga (remove o valor) o início com
    /// o Windows. Toda falha do registro vira mensagem clara no retorno (RN-30).
    /// </summary>
    public ResultadoDoInicio Definir(bool ativo)
    {
        try
        {
            if (ativo)
            {
                // Only turning it on needs the executable path. Turning it off works without one.
                if (string.IsNullOrWhiteSpace(_caminhoDoExecutavel))
                    return new ResultadoDoInicio(false, "Não foi possível descobrir o caminho do executável para iniciar com o Windows.");
                _repositorio.Gravar(ComandoEsperado());
            }
            else
            {
                // Removing an absent value is not an error (see Remover), so turning it off twice
                // still succeeds.
                _repositorio.Remover();
            }

            return new ResultadoDoInicio(true, "");
        }
        catch (Exception ex)
        {
            // Every exception becomes a failed result carrying its message. Nothing propagates to
            // the caller.
            return new ResultadoDoInicio(false, "Não foi possível " + (ativo ? "ligar" : "desligar")
                + " o início com o Windows: " + ex.Message);
        }
    }
}
