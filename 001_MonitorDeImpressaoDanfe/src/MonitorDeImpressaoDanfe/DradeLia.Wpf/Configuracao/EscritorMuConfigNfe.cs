/*
 * Validates the data and the monitor index, then loads the existing ini or starts an empty one,
 * sets only the keys the configuration screen owns, and saves it. All checks run before the file
 * is read, so invalid input leaves it untouched.
 */
using System.IO;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Configuracao;

/// <summary>
/// Grava no muConfigNFe.ini os campos da tela de configuração, mantendo as demais seções e
/// chaves do arquivo. Dados inválidos lançam <see cref="ConfiguracaoInvalidaException" />; sem
/// permissão, sai a <see cref="UnauthorizedAccessException" /> que leva à gravação elevada.
/// </summary>
public static class EscritorMuConfigNfe
{
    public static void Gravar(string caminho, DadosDeConfiguracao dados, int indiceDoMonitor)
    {
        if (dados is null)
            throw new ConfiguracaoInvalidaException("Dados de configuração não informados.");

        var problemas = ValidadorDeConfiguracao.Validar(dados);
        if (problemas.Count > 0)
            throw new ConfiguracaoInvalidaException(string.Join(Environment.NewLine, problemas));

        // Checked after the field validation; an index of 11 throws with a message naming monitor
        // 11.
        if (indiceDoMonitor is < 1 or > InstanciaUnica.MaximoDeMonitores)
            throw new ConfiguracaoInvalidaException($"Monitor {indiceDoMonitor} inválido: use de 1 a 10.");

        // A missing file is not an error; the keys start from an empty ini.
        var ini = File.Exists(caminho) ? ArquivoIni.Ler(caminho) : ArquivoIni.Vazio();

        // The filiais are normalized by SepararFiliais and joined with commas and no spaces.
        ini.Definir(ChavesDoIni.SecaoFilial, ChavesDoIni.Filial, string.Join(",", AnalisadorDeValores.SepararFiliais(dados.Filial)));
        ini.Definir(ChavesDoIni.SecaoImpressao, ChavesDoIni.Danfe, (dados.ImpressoraDanfe ?? "").Trim());
        ini.Definir(ChavesDoIni.SecaoImpressao, ChavesDoIni.DanfePaisagem, (dados.ImpressoraPaisagem ?? "").Trim());
        ini.Definir(ChavesDoIni.SecaoImpressao, ChavesDoIni.NumeroDeVias, dados.NumeroDeVias.ToString());
        ini.Definir(ChavesDoIni.SecaoVariosMonitores, ChavesDoIni.TrabalhaComVariosMonitores, dados.VariosMonitores ? "S" : "N");
        // Only this monitor's range key is written, so index 3 sets VariosMonitores3. The digits
        // are joined with a comma and a space.
        ini.Definir(ChavesDoIni.SecaoVariosMonitores, ChavesDoIni.ChaveDaFaixa(indiceDoMonitor),
            string.Join(", ", AnalisadorDeValores.AnalisarFaixa(dados.FaixaNumOrd).Digitos));

        // Nothing is caught here, so an UnauthorizedAccessException reaches the caller.
        ini.Gravar(caminho);
    }
}
