namespace DradeLia.Wpf.Configuracao;

/// <summary>
/// Os campos do muConfigNFe.ini que a tela de configuração edita e grava. Também viaja em JSON
/// para o processo elevado (<see cref="AplicadorElevado" />).
/// </summary>
public sealed class DadosDeConfiguracao
{
    /// <summary>[FILIALNFE] Filial: filiais separadas por vírgula.</summary>
    public string Filial { get; set; } = "";

    /// <summary>[IMPRESSAO] Danfe.</summary>
    public string ImpressoraDanfe { get; set; } = "";

    /// <summary>[IMPRESSAO] DanfePaisagem.</summary>
    public string ImpressoraPaisagem { get; set; } = "";

    /// <summary>[IMPRESSAO] NumeroDeVias.</summary>
    public int NumeroDeVias { get; set; } = 1;

    /// <summary>[VARIOSMONITORES] TrabalhaComVariosMonitores=S.</summary>
    public bool VariosMonitores { get; set; }

    /// <summary>[VARIOSMONITORES] VariosMonitoresN: dígitos finais de NumOrd deste monitor.</summary>
    public string FaixaNumOrd { get; set; } = "";
}
