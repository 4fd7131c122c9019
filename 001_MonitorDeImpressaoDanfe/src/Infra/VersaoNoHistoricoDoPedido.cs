namespace DradeLia.Wpf.Infra;

/// <summary>
/// A versão seguida do nome do sistema, com que este monitor assina o histórico do pedido.
/// </summary>
public static class VersaoNoHistoricoDoPedido
{
    /// <summary>Nome do sistema que segue a versão.</summary>
    public const string NomeDoSistema = "MonitorImpDANFE";

    /// <summary>
    /// The version is used as given. For example, "1.4.2" becomes "1.4.2-MonitorImpDANFE".
    /// </summary>
    public static string Montar(string versao) => versao + "-" + NomeDoSistema;
}
