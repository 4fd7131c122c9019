namespace Enterprise.UseCases.Comunicacao.Helpers;

/// <summary>
/// Categorias (CATEGORIA.OID) de comunicação com tratamento próprio no cadastro de comunicações de pessoa.
/// </summary>
public static class CategoriasComunicacao
{
    /// <summary>
    /// E-mail que não fica ligado a um endereço da pessoa (o terceiro tipo de e-mail aceito
    /// em ComunicacaoPessoaHelper.CATEGORIAS_EMAIL, além do de comunicação e do de NF-e).
    /// </summary>
    public const int EMAIL_AREA_FINANCEIRA = 34362;
}

/// <summary>
/// Endereço "indeterminado" gravado nas comunicações que não pertencem a um endereço.
/// </summary>
public static class EnderecoDefault
{
    public const int ENDERECO_PADRAO = 7;
}
