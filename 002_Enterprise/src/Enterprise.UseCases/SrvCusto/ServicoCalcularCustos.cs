namespace Enterprise.UseCases.SrvCusto;

#region Input

public record CalcularCustosInput
{
    public decimal PrecoUnitario { get; set; }
    public required string CodigoProduto { get; set; }
    public required string EstadoFornecedor { get; set; }
    public required string EstadoFilial { get; set; }
    public required string Tpo { get; set; } // Tipo Operacao (NORMAL, ZONAFRANCA, ZONAFRANCA343_SUFRAMA, ZONAFRANCA_SUFRAMA, BASEREDUZIDACREDITO, EXPORTBAIXO)
    public required string CodigoFilial { get; set; } // Necessario para identificar cliente
    public decimal Quantidade { get; set; } // Necessario para calcular preco médio (Ex: Transferencia 1 unidade, Compra 1000 kilos - calcula preco medio)

    // Estes campos são usados para cálculo de base de ICMS ST, conforme a CONFAZ 187/2023
    public bool FornecedorSimplesNacional { get; set; }

    public bool TransportadorSimplesNacional { get; set; }

    // Tipo de substituição tributária (TipoMargemSt); vazio = "A"
    public string? TipoSubstituicao { get; set; }

    // Deduções que podem ser aplicadas no cálculo (descontos ramo atividade, redução ICMS base, etc)
    public List<ComposicaoInput> Composicoes { get; set; }

}

public class ComposicaoInput
{
    public int OidTipoPesquisa { get; set; }
    public int OidSinal { get; set; }
    public decimal Valor { get; set; }
    public int TipoCalculo { get; set; } // 1 - ABSOLUTO, 2 - PERCENTUAL
}
#endregion // Input

#region Output

public record CalcularCustosOutput
{
    public decimal ValorST { get; set; }
    public decimal ValorSTAntecipada { get; set; }
    public decimal PrecoInicial { get; set; }
    public decimal PrecoNFCompra { get; set; }
    public decimal PrecoCusto { get; set; }
    public decimal PrecoMargemZero { get; set; }
    public decimal PrecoVenda { get; set; }
    /// <summary>
    /// null! only silences the nullable warning; the value is null until assigned.
    /// </summary>
    public string TipoSubstituicaoTributaria { get; set; } = null!; //TipoMargemSt
    public decimal PercentualSubstituicao { get; set; } //PercMVA

    public decimal PrecoTotal { get; set; }

    public decimal ValorIPI { get; set; }
    /// <summary>
    /// A public field rather than a property, unlike the other members, and null until assigned.
    /// </summary>
    public System.Collections.Immutable.ImmutableList<ComposicaoComValorAbsoluto> ComposicoesComValorAbsoluto;

    public class ComposicaoComValorAbsoluto
    {
        public int OidTipoPesquisa { get; set; }
        public decimal ValorAbsoluto { get; set; }
    }

}
#endregion // Output
