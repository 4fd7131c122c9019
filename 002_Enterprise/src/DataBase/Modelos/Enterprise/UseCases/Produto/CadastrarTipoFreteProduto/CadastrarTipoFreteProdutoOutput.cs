namespace Enterprise.UseCases.Produto;

/// <summary>
/// Result of registering a freight type. It echoes the product code and the stored freight type
/// identifier.
/// </summary>
public record CadastrarTipoFreteProdutoOutput
{
    public int ID { get; set; }

    /// <summary>
    /// Identificador em que diz se o produto é do tipo de frete grátis = 2 , não pode ser tratado = 3 , cumpridos todos os requisitos e finalizado correndo tudo certo = 0
    /// </summary>
    public int IDTipoDeFrete { get; set; }

    /// <summary>
    /// Código do produto que foi registrado o tipo de frete.
    /// </summary>
    public string CodigoProduto { get; set; }
}
