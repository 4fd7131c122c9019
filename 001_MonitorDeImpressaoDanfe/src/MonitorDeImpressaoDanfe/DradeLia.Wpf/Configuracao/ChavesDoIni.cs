namespace DradeLia.Wpf.Configuracao;

/// <summary>Seções e chaves do muConfigNFe.ini gravadas pela tela de configuração.</summary>
public static class ChavesDoIni
{
    public const string SecaoFilial = "FILIALNFE";
    public const string Filial = "Filial";

    public const string SecaoImpressao = "IMPRESSAO";
    public const string Danfe = "Danfe";
    public const string DanfePaisagem = "DanfePaisagem";
    public const string NumeroDeVias = "NumeroDeVias";

    public const string SecaoVariosMonitores = "VARIOSMONITORES";
    public const string TrabalhaComVariosMonitores = "TrabalhaComVariosMonitores";

    /// <summary>A chave da faixa de NumOrd de um monitor: VariosMonitores1..VariosMonitores10.</summary>
    public static string ChaveDaFaixa(int indiceDoMonitor) => "VariosMonitores" + indiceDoMonitor;
}
