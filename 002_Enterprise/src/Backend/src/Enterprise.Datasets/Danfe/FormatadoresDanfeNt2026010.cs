namespace Enterprise.Datasets.Danfe;

/// <summary>
/// Formatadores próprios da versão DANFE NT2026.010 (CRT, IBS/CBS, FCP/DIFAL e canhoto).
/// </summary>
public static class FormatadoresDanfeNt2026010
{
    public const string DescricaoDoCrt1 = "1 - SIMPLES NACIONAL";
    public const string DescricaoDoCrt2 = "2 - SIMPLES NACIONAL - EXCESSO DE SUBLIMITE DE RECEITA BRUTA";
    public const string DescricaoDoCrt3 = "3 - REGIME NORMAL";
    public const string DescricaoDoCrt4 = "4 - SIMPLES NACIONAL - MICROEMPREENDEDOR INDIVIDUAL (MEI)";

    /// <summary>Texto amigável do CRT conforme tabela do manual de integração da NF-e.</summary>
    public static string DescricaoDoCrt(object? crt)
    {
        // Matching is on trimmed invariant text, so string "1", int 1 and decimal 1 all match. A
        // decimal stored as 1.0 renders "1.0" and yields empty.
        return FormatadoresDanfe.Aparar(crt) switch
        {
            "1" => DescricaoDoCrt1,
            "2" => DescricaoDoCrt2,
            "3" => DescricaoDoCrt3,
            "4" => DescricaoDoCrt4,
            _ => string.Empty
        };
    }

    /// <summary>Valor total da NF-e (`vNFTot`) com fallback para `vNF` quando `vNFTot` é nulo.</summary>
    public static decimal? ValorTotalDaNota(decimal? vNFTot, decimal? vNF)
    {
        return vNFTot ?? vNF;
    }

    /// <summary>Alíquota do tributo: usa a efetiva quando informada e maior que zero, senão cai na vigente.</summary>
    public static decimal? AliquotaDoTributo(decimal? efetiva, decimal? vigente)
    {
        // A null, zero or negative effective rate falls back to vigente, which may itself be null.
        return efetiva is > 0 ? efetiva : vigente;
    }

    /// <summary>Texto entre colchetes com NCM e cClassTrib (cClassTrib opcional, suprimido quando vazio).</summary>
    public static string TextoNcmEClassificacao(string? ncm, string? cClassTrib)
    {
        var texto = $"[NCM {FormatadoresDanfe.Aparar(ncm)}]";
        var classificacao = FormatadoresDanfe.Aparar(cClassTrib);
        // The NCM bracket is always present: a null NCM gives "[NCM ]".
        return classificacao.Length > 0 ? $"{texto} [cClassTrib {classificacao}]" : texto;
    }

    /// <summary>True quando há IBS ou CBS monofásico maior que zero a exibir.</summary>
    public static bool ExibeLinhaMonofasicoIbsCbs(decimal? vIbsMono, decimal? vCbsMono)
    {
        return vIbsMono is > 0 || vCbsMono is > 0;
    }

    /// <summary>True quando há informação de FCP ou DIFAL maior que zero a exibir.</summary>
    public static bool ExibeLinhaFcpDifal(decimal? vFcp, decimal? vFcpSt, decimal? vIcmsUfDest, decimal? vFcpUfDest)
    {
        return vFcp is > 0 || vFcpSt is > 0 || vIcmsUfDest is > 0 || vFcpUfDest is > 0;
    }

    /// <summary>Valor exibido no campo informativo de FCP/DIFAL (número pt-BR com 2 casas) ou string vazia quando nulo/zero.</summary>
    public static string ValorDoCampoFcpDifal(decimal? valor)
    {
        // Negative values are hidden the same as zero.
        return valor is null or <= 0 ? string.Empty : FormatadoresDanfe.FormatarNumero(valor, 2);
    }

    /// <summary>Decide se o DANFE deve exibir o canhoto: exibe, exceto quando o valor do parâmetro é "S".</summary>
    public static bool ExibeCanhoto(string? valorDoParametro)
    {
        // The check is trimmed and case-insensitive, so "s" or " S " hide the stub. Null, empty or
        // any other value shows it.
        return !string.Equals((valorDoParametro ?? string.Empty).Trim(), "S", StringComparison.OrdinalIgnoreCase);
    }
}
