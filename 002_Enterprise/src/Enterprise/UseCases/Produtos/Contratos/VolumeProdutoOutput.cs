using System;


namespace Enterprise.UseCases.Produto.Contratos;


/// <summary>
/// Define a entidade de saida para os volumes de um produto
/// </summary>
public record VolumeProdutoOutput()
{

    public string CodigoProduto
    {
        get;
        set;
    }

    /// <summary>
    /// When unset, DataCadastro holds DateTime.MinValue, not null.
    /// </summary>
    public DateTime DataCadastro
    {
        get;
        set;
    }
    public string Descricao
    {
        get;
        set;
    }
    public string Identificacao
    {
        get;
        set;
    }
    public int ItemVolume
    {
        get;
        set;
    }
    /// <summary>
    /// Decimal keeps fractional quantities exact in base ten; when unset, it is zero.
    /// </summary>
    public decimal QuantidadeVolume
    {
        get;
        set;
    }

    public string TipoVolume
    {
        get;
        set;
    }


}
