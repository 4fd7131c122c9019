namespace DradeLia.Wpf.Infra;

/// <summary>
/// Argumentos da linha de comando do monitor. Um só executável faz os dois papéis: o monitor
/// e, com <see cref="Configuracao.AplicadorElevado.Argumento"/>, a gravação elevada da
/// configuração. Argumento desconhecido ou sem valor vira erro em <see cref="Erros"/>, que o
/// início recusa com o código 2.
/// </summary>
public sealed class Argumentos
{
    /// <summary>Caminho do ini quando <see cref="ArgumentoConfig"/> não é informado.</summary>
    public const string CaminhoPadraoDoIni = @"C:\Windows\muconfignfe.ini";

    public const string ArgumentoAutomatico = "--automatico";
    public const string ArgumentoCicloUnico = "--ciclo-unico";
    public const string ArgumentoSemJanela = "--sem-janela";
    public const string ArgumentoServicosFalsos = "--servicos-falsos";
    public const string ArgumentoGanchoDaBandeja = "--gancho-bandeja";
    public const string ArgumentoConfig = "--config";

    private readonly List<string> _erros = new();

    /// <summary>Início automático: sem bandeja e sem trazer outra instância para a frente.</summary>
    public bool Automatico { get; private set; }

    /// <summary>Faz uma única passada pela fila e encerra.</summary>
    public bool CicloUnico { get; private set; }

    /// <summary>Roda o ciclo sem janela, até o arquivo de parada aparecer.</summary>
    public bool SemJanela { get; private set; }

    /// <summary>Serviços e impressoras falsos, com três itens na fila (modo de teste).</summary>
    public bool ServicosFalsos { get; private set; }

    /// <summary>Liga o gancho de teste do menu da bandeja.</summary>
    public bool GanchoDaBandeja { get; private set; }

    /// <summary>Início com o Windows: a janela começa oculta na bandeja.</summary>
    public bool IniciarNaBandeja { get; private set; }

    /// <summary>O muConfigNFe.ini em uso.</summary>
    public string CaminhoDoIni { get; private set; } = CaminhoPadraoDoIni;

    /// <summary>Carga em Base64 do papel elevado; <c>null</c> no papel de monitor.</summary>
    public string? AplicarConfiguracao { get; private set; }

    public IReadOnlyList<string> Erros => _erros;

    public static Argumentos Analisar(IEnumerable<string>? argumentos)
    {
        var resultado = new Argumentos();
        var lista = (argumentos ?? Array.Empty<string>()).ToList();

        for (int i = 0; i < lista.Count; i++)
        {
            string argumento = lista[i].Trim();
            if (argumento.Length == 0)
                continue;

            // Também aceita a forma --opcao=valor.
            string? valorEmbutido = null;
            int igual = argumento.IndexOf('=');
            if (argumento.StartsWith("--", StringComparison.Ordinal) && igual > 2)
            {
                valorEmbutido = argumento[(igual + 1)..];
                argumento = argumento[..igual];
            }

            switch (argumento.ToLowerInvariant())
            {
                case ArgumentoAutomatico:
                    resultado.Automatico = true;
                    break;
                case ArgumentoCicloUnico:
                    resultado.CicloUnico = true;
                    break;
                case ArgumentoSemJanela:
                    resultado.SemJanela = true;
                    break;
                case ArgumentoServicosFalsos:
                    resultado.ServicosFalsos = true;
                    break;
                case ArgumentoGanchoDaBandeja:
                    resultado.GanchoDaBandeja = true;
                    break;
                case InicioComWindows.Argumento:
                    resultado.IniciarNaBandeja = true;
                    break;
                case ArgumentoConfig:
                {
                    string? valor = valorEmbutido ?? ProximoValor(lista, ref i);
                    if (string.IsNullOrWhiteSpace(valor))
                        resultado._erros.Add($"O argumento {ArgumentoConfig} exige o caminho do muConfigNFe.ini.");
                    else
                        resultado.CaminhoDoIni = valor.Trim().Trim('"');
                    break;
                }
                case Configuracao.AplicadorElevado.Argumento:
                {
                    string? valor = valorEmbutido ?? ProximoValor(lista, ref i);
                    if (string.IsNullOrWhiteSpace(valor))
                        resultado._erros.Add($"O argumento {Configuracao.AplicadorElevado.Argumento} exige a configuração codificada.");
                    else
                        resultado.AplicarConfiguracao = valor.Trim();
                    break;
                }
                default:
                    resultado._erros.Add($"Argumento desconhecido: {lista[i]}");
                    break;
            }
        }

        return resultado;
    }

    /// <summary>O valor que segue a opção, quando não é outra opção.</summary>
    private static string? ProximoValor(List<string> lista, ref int i)
    {
        if (i + 1 >= lista.Count || lista[i + 1].StartsWith("--", StringComparison.Ordinal))
            return null;

        i++;
        return lista[i];
    }
}
