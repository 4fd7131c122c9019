namespace Enterprise.Datasets.Danfe;

/// <summary>
/// Opções de impressão repassadas aos datasets da DANFE.
/// </summary>
public record DanfeOpcoes
{
    /// <summary>Casas decimais da quantidade.</summary>
    public int CasasDecimaisQuantidade { get; init; }

    /// <summary>Casas decimais do valor unitário.</summary>
    public int CasasDecimaisValorUnitario { get; init; }

    /// <summary>Logotipo do emitente (imagem binária), opcional.</summary>
    public byte[] Logotipo { get; init; }

    /// <summary>Tipo de logotipo do emitente.</summary>
    public int TipoLogotipo { get; init; }

    /// <summary>Indica se o desconto é destacado por item.</summary>
    public bool DestacarDescontoPorItem { get; init; }

    /// <summary>Origem da impressão.</summary>
    public string Origem { get; init; }

    /// <summary>Usuário da impressão.</summary>
    public int UsuarioOid { get; init; }

    /// <summary><c>true</c> quando impresso como pré-DANFE.</summary>
    public bool PreDanfe { get; init; }

    /// <summary>Ajuste da margem inferior do relatório, em centímetros.</summary>
    public decimal AjusteMargemInferiorCm { get; init; }

    /// <summary>Caminho da imagem do verso da DANFE.</summary>
    public string CaminhoImagemVerso { get; init; }
}
