/*
 * Two mutable records carry the query and result of a CBS/IBS tax lookup: the input names an
 * operation, product, state, city, optional date and classification code, and the output returns
 * the CST, rates, reduction percentages and indicator flags.
 */
namespace Enterprise.UseCases.Tributacao;

public record ObterTributacaoCBSIBSPorOperacaoInput
{
    public string? TpO { get; set; }
    public string? CodigoProduto { get; set; }
    public string? SiglaUF { get; set; }
    /// <summary>
    /// OidCidade is a non-nullable int, so an unset city arrives as zero rather than null, unlike
    /// the other input fields.
    /// </summary>
    public int OidCidade { get; set; }
    public DateTime? DataOperacao { get; set; }
    public string? CodigoClassificacaoTributaria { get; set; }
}

public record ObterTributacaoCBSIBSPorOperacaoOutput
{
    public bool DispensaApuracao_CBS_IBS_IS { get; set; }
    public string? CodigoClassificacaoTributaria { get; set; }
    public string? CST { get; set; }
    public decimal AliquotaCBS { get; set; }
    public decimal AliquotaIBSEstadual { get; set; }
    public decimal AliquotaIBSMunicipal { get; set; }
    public decimal PercentualReducaoCBS { get; set; }
    public decimal PercentualReducaoIBS { get; set; }

    public bool IndicadorDeRedutorBC { get; set; }
    public bool IndicadorDeGTribRegular { get; set; }
    public bool IndicadorDeCredPres { get; set; }
    public bool IndicadorDeMono { get; set; }
    public bool IndicadorDeMonoReten { get; set; }
    public bool IndicadorDeMonoRet { get; set; }
    public bool IndicadorDeMonoDif { get; set; }
}
