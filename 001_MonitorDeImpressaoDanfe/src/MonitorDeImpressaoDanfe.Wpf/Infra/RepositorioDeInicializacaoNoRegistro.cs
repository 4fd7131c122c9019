using Microsoft.Win32;

namespace DradeLia.Wpf.Infra;

/// <summary>
/// Repositório de uso pessoal em HKCU: valor <c>MonitorDeImpressaoDanfe</c> dentro de
/// <c>Software\Microsoft\Windows\CurrentVersion\Run</c>. Todas as falhas do registo sobem
/// para quem chama, que mostra o erro claro (RN-30).
/// </summary>
public sealed class RepositorioDeInicializacaoNoRegistro : IRepositorioDeInicializacao
{
    /// <summary>Chave padrão do Windows para iniciar um aplicativo no início de sessão.</summary>
    public const string CaminhoDaChave = @"Software\Microsoft\Windows\CurrentVersion\Run";
    public const string NomeDoValor = "MonitorDeImpressaoDanfe";

    public string? LerComando()
    {
        using RegistryKey? chave = Registry.CurrentUser.OpenSubKey(CaminhoDaChave, writable: false);
        // Returns null when the key is missing or the value is not a string.
        return chave?.GetValue(NomeDoValor) as string;
    }

    public void Gravar(string comando)
    {
        using RegistryKey chave = Registry.CurrentUser.CreateSubKey(CaminhoDaChave, writable: true)!;
        chave.SetValue(NomeDoValor, comando, RegistryValueKind.String);
    }

    public void Remover()
    {
        using RegistryKey? chave = Registry.CurrentUser.OpenSubKey(CaminhoDaChave, writable: true);
        // A missing key or value is ignored, so removing twice succeeds.
        chave?.DeleteValue(NomeDoValor, throwOnMissingValue: false);
    }
}
