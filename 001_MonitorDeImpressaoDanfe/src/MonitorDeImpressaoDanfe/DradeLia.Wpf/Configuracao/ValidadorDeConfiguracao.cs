namespace DradeLia.Wpf.Configuracao;

/// <summary>
/// As regras que o início do monitor cobra do muConfigNFe.ini, conferidas antes de gravar: sem
/// elas o monitor gravaria uma configuração que ele mesmo recusaria ao abrir.
/// </summary>
public static class ValidadorDeConfiguracao
{
    public const string FilialObrigatoria = "Informe ao menos uma filial.";
    public const string ViasInvalidas = "O número de vias deve ser 1 ou mais.";
    public const string FaixaObrigatoria = "Com vários monitores, informe a faixa de NumOrd deste monitor (dígitos de 0 a 9 separados por vírgula).";
    public const string FaixaInvalida = "Faixa de NumOrd inválida: use apenas dígitos de 0 a 9 separados por vírgula.";

    /// <summary>Os problemas encontrados; vazio quando os dados podem ser gravados.</summary>
    public static IReadOnlyList<string> Validar(DadosDeConfiguracao dados)
    {
        var problemas = new List<string>();

        if (AnalisadorDeValores.SepararFiliais(dados.Filial).Count == 0)
            problemas.Add(FilialObrigatoria);

        if (dados.NumeroDeVias < 1)
            problemas.Add(ViasInvalidas);

        var (faixaValida, digitos) = AnalisadorDeValores.AnalisarFaixa(dados.FaixaNumOrd);
        if (!faixaValida)
            problemas.Add(FaixaInvalida);
        else if (dados.VariosMonitores && digitos.Count == 0)
            problemas.Add(FaixaObrigatoria);

        return problemas;
    }
}
