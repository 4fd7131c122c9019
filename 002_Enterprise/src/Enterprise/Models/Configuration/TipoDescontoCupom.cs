namespace Enterprise.Models
{
    /// <summary>
    /// Tipo de desconto do cupom (CupomDesconto.TipoDesconto): 1 Percentual, 2 Valor, 3 Frete grátis.
    /// </summary>
    public enum TipoDescontoCupom
    {
        Percentual = 1,
        Valor = 2,
        FreteGratis = 3
    }
}
