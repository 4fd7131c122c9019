using System.IO;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Configuracao;

/// <summary>
/// Lê o arquivo C:\Windows\muconfignfe.ini e monta o
/// <see cref="ConfiguracaoDoMonitor" />.
/// </summary>
/// <remarks>
/// A faixa de numeração ordem (1, 2, 3) é uma lista de dígitos separada
/// por vírgula (por exemplo VariosMonitores1=1, 3). São aceitos apenas
/// dígitos.
/// </remarks>
public static class LeitorMuConfigNfe
{
    /// <summary>
    /// Dias de retenção entre 1 e 3650; fora disso, ou inválido, vale
    /// <paramref name="padrao" />.
    /// </summary>
    private static int DiasValidos(string? texto, int padrao)
        => int.TryParse(texto?.Trim(), out var v) && v is >= 1 and <= LimpadorDeTemporarios.MaximoDeDias ? v : padrao;

    /// <summary>
    /// Carrega o arquivo. Se não existir, retorna uma configuração vazia
    /// marcada como <see cref="ConfiguracaoDoMonitor.ArquivoExiste" /> falso
    /// para a interface pedir confirmação antes de criar.
    /// </summary>
    public static ConfiguracaoDoMonitor Ler(string caminho, int indiceDoMonitor = 1)
    {
        if (!File.Exists(caminho))
        {
            return new ConfiguracaoDoMonitor { ArquivoExiste = false, IndiceDoMonitor = indiceDoMonitor };
        }

        return Interpretar(ArquivoIni.Ler(caminho), indiceDoMonitor);
    }

    /// <summary>Interpreta um arquivo já carregado.</summary>
    public static ConfiguracaoDoMonitor Interpretar(ArquivoIni ini, int indiceDoMonitor = 1)
    {
        // The raw text is kept in Dados while Filiais gets the parsed list, so writing it back
        // keeps what was typed.
        var filial = ini.Obter("FILIALNFE", "Filial") ?? "";
        var danfe = ini.Obter("IMPRESSAO", "Danfe") ?? "";
        var paisagem = (ini.Obter("IMPRESSAO", "DanfePaisagem") ?? "").Trim();
        // Zero, negative, blank or non-numeric values become one copy.
        var vias = int.TryParse(ini.Obter("IMPRESSAO", "NumeroDeVias"), out var v) && v >= 1 ? v : 1;

        // Only "S", in any case, turns this on. A missing key or any other value means false.
        var varios = string.Equals(ini.Obter("VARIOSMONITORES", "TrabalhaComVariosMonitores"), "S",
            StringComparison.OrdinalIgnoreCase);
        // The key depends on the monitor index, so each monitor reads its own range.
        var faixa = ini.Obter("VARIOSMONITORES", ChavesDoIni.ChaveDaFaixa(indiceDoMonitor)) ?? "";

        // An empty range gives FaixaValida true with no digits. A non-digit token gives false.
        var (faixaEhNumOrd, digitosNumOrd) = AnalisadorDeValores.AnalisarFaixa(faixa);

        return new ConfiguracaoDoMonitor
        {
            ArquivoExiste = true,
            IndiceDoMonitor = indiceDoMonitor,
            Filiais = AnalisadorDeValores.SepararFiliais(filial),
            UsuarioOid = InterpretadorDeInteiros.PositivoOuPadrao(ini.Obter("MONITOR", "UsuarioOid"), 1),
            DiasDeRetencaoDosTemporarios = DiasValidos(ini.Obter("MONITOR", "DiasRetencaoTemporarios"), LimpadorDeTemporarios.DiasPadraoDosTemporarios),
            DiasDeRetencaoDosLogs = DiasValidos(ini.Obter("MONITOR", "DiasRetencaoLogs"), LimpadorDeTemporarios.DiasPadraoDosLogs),
            CasasDecimaisQuantidade = InterpretadorDeInteiros.CasasDecimais(ini.Obter("Danfe", "numerodecimaisquantidade")),
            CasasDecimaisValorUnitario = InterpretadorDeInteiros.CasasDecimais(ini.Obter("Danfe", "numerodecimaispreco")),
            CaminhoDaLogoDoDanfe = (ini.Obter("Danfe", "LogoTipoDanfe") ?? "").Trim().Trim('"'),
            TipoLogotipo = int.TryParse((ini.Obter("Danfe", "PadraoLogoTipoDanfe") ?? "").Trim(), out var logoTipo)
                && logoTipo is 1 or 2
                    ? logoTipo : 2,
            Empresa = (ini.Obter("EMPRESA", "Nome") ?? "").Trim(),
            Dados = new DadosDeConfiguracao
            {
                Filial = filial,
                ImpressoraDanfe = danfe,
                ImpressoraPaisagem = paisagem,
                NumeroDeVias = vias,
                VariosMonitores = varios,
                FaixaNumOrd = faixa,
            },
            DigitosNumOrd = digitosNumOrd,
            FaixaValida = faixaEhNumOrd,
        };
    }
}

/// <summary>
/// Monta o caminho da logo do DANFE por filial.
/// </summary>
/// <remarks>
/// Regras: se existir o arquivo da filial (o caminho do ini com "_filial"
/// antes da extensão), ele é usado; senão, é usado o caminho do ini, se
/// existir. Sem nenhum deles, vale a logo padrão da empresa.
/// </remarks>
public static class ResolvedorDeLogotipoDoDanfe
{
    /// <summary>
    /// Retorna os bytes e o tipo da logo. Se não houver arquivo legível no
    /// caminho do ini, devolve a logo padrão da empresa com o tipo 1.
    /// </summary>
    public static (byte[] bytes, int tipo) Resolver(string? caminhoDoIni, string filial, int tipoPadrao, byte[]? logoPadraoDaEmpresa)
    {
        var caminho = ResolverCaminho(caminhoDoIni, filial);
        // No path means no read; the company default is used.
        var bytes = caminho is null ? null : LeitorDeLogotipo.LerImagem(caminho);

        // The company default always gets type 1, whatever tipoPadrao says.
        if (bytes is null)
            return (logoPadraoDaEmpresa!, 1);

        // The file's type is 1 only when tipoPadrao is 1; every other value becomes 2.
        return (bytes, tipoPadrao == 1 ? 1 : 2);
    }

    public static string? ResolverCaminho(string? caminhoDoIni, string filial)
    {
        if (string.IsNullOrWhiteSpace(caminhoDoIni))
        {
            return null;
        }

        // ponto must be above zero, so a path starting with a dot never gets the branch suffix.
        // For example, "C:\logo.png" with branch "01" tries "C:\logo_01.png".
        var ponto = caminhoDoIni.LastIndexOf('.');
        // A blank branch skips the per-branch file and goes straight to the ini path.
        if (ponto > 0 && !string.IsNullOrWhiteSpace(filial))
        {
            var caminhoFilial = caminhoDoIni[..ponto] + "_" + filial.Trim() + caminhoDoIni[ponto..];
            if (File.Exists(caminhoFilial))
            {
                return caminhoFilial;
            }
        }

        // The ini path is used only if it exists; otherwise null leads to the company default.
        return File.Exists(caminhoDoIni) ? caminhoDoIni : null;
    }
}
