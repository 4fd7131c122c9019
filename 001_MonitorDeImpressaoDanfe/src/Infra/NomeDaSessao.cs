using System;

namespace DradeLia.Wpf.Infra;

/// <summary>
/// O nome com que o monitor identifica a sua sessão.
/// </summary>
public static class NomeDaSessao
{
    /// <summary>O identificador procurado nos nomes de sessão.</summary>
    public const string Identificador = "MONITORIMPDANFE";

    /// <summary>
    /// Monta o nome da sessão, sempre com a versão ao lado.
    /// </summary>
    public static string Montar(string versao) => $"MonitorImpDANFE [WPF] - Versão: {versao}";

    /// <summary>
    /// O texto contém o identificador deste monitor, sem distinguir maiúsculas.
    /// </summary>
    public static bool ContemIdentificador(string texto) =>
        texto.Contains(Identificador, StringComparison.OrdinalIgnoreCase);
}
