namespace Enterprise.UseCases.Produto;

/// <summary>
/// Request to register a product's freight type. OidUsuario selects the user whose data goes into
/// the ERP log entry.
/// </summary>
public record CadastrarTipoFreteProdutoInput
{
    /// <summary>
    /// Identificador em que diz se o produto é do tipo de frete grátis = 2 , não pode ser tratado = 3 , cumpridos todos os requisitos e finalizado correndo tudo certo = 0
    /// </summary>
    public int IDTipoDeFrete { get; set; }

    /// <summary>
    /// Oid do usuário que é responsável pelo registro.Esse campo será utilizado para adquirir os dados do usuário para realizar o registro no controle de log de ERP.
    /// </summary>
    public int OidUsuario { get; set; }

    /// <summary>
    /// Código do produto que será registrado o tipo de frete.
    /// </summary>
    public string CodigoProduto { get; set; }
}
