using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Configuracao;

/// <summary>
/// A configuração em uso, lida do muConfigNFe.ini por <see cref="LeitorMuConfigNfe" />. Sem o
/// arquivo, vale a instância vazia (<see cref="ArquivoExiste" /> falso, sem filiais).
/// </summary>
public sealed class ConfiguracaoDoMonitor
{
    public bool ArquivoExiste { get; init; }

    /// <summary>O monitor (1..10) cuja faixa foi lida.</summary>
    public int IndiceDoMonitor { get; init; } = 1;

    public IReadOnlyList<string> Filiais { get; init; } = Array.Empty<string>();

    public int UsuarioOid { get; init; } = 1;

    public int DiasDeRetencaoDosTemporarios { get; init; } = LimpadorDeTemporarios.DiasPadraoDosTemporarios;

    public int DiasDeRetencaoDosLogs { get; init; } = LimpadorDeTemporarios.DiasPadraoDosLogs;

    public int CasasDecimaisQuantidade { get; init; } = 4;

    public int CasasDecimaisValorUnitario { get; init; } = 4;

    /// <summary>[Danfe] LogoTipoDanfe: caminho da logo (por filial com "_filial" antes da extensão).</summary>
    public string CaminhoDaLogoDoDanfe { get; init; } = "";

    /// <summary>[Danfe] PadraoLogoTipoDanfe: 1 ou 2 (padrão 2).</summary>
    public int TipoLogotipo { get; init; } = 2;

    /// <summary>[EMPRESA] Nome: mostrado no título da janela e no "Sobre".</summary>
    public string Empresa { get; init; } = "";

    /// <summary>Os campos editáveis na tela de configuração, como estão no arquivo.</summary>
    public DadosDeConfiguracao Dados { get; init; } = new();

    /// <summary>Os dígitos finais de NumOrd que este monitor atende; vazio atende todos.</summary>
    public IReadOnlyList<int> DigitosNumOrd { get; init; } = Array.Empty<int>();

    /// <summary>A faixa do ini tem só dígitos de 0 a 9 separados por vírgula.</summary>
    public bool FaixaValida { get; init; } = true;

    public bool VariosMonitores => Dados.VariosMonitores;

    public int NumeroDeVias => Dados.NumeroDeVias;

    /// <summary>[IMPRESSAO] Danfe: impressora usada quando a nota não traz outra.</summary>
    public string ImpressoraPadrao => Dados.ImpressoraDanfe;

    /// <summary>[IMPRESSAO] DanfePaisagem: impressora dos DANFEs em paisagem; vazia usa a padrão.</summary>
    public string ImpressoraPadraoPaisagem => Dados.ImpressoraPaisagem;
}
