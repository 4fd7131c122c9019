/*
 * Carries, per origin document, the CBS and IBS figures of a service invoice as nullable fields,
 * so a value that was not computed stays null rather than zero.
 */
namespace Enterprise.UseCases.Tributacao
{
    /// <summary>
    /// Dados de CBS/IBS (reforma tributária) calculados para uma nota fiscal de serviço (NFS-e),
    /// montados por GerarDadosTributosNotaFiscalServico a partir do documento de origem.
    /// </summary>
    public record DadosNotaNFSe
    {
        /// <summary>
        /// Only non-nullable member, so it reads 0 until set.
        /// </summary>
        public int OidDocDeOrigem { get; set; }
        public string? CodigoClassificacaoTributariaCBSIBS { get; set; }
        public string? CSTCBSIBS { get; set; }
        public string? CodigoOperacao { get; set; }
        public string? CodigoNBS { get; set; }
        public int? FinalidadeNFSe { get; set; }
        public int? IndicadorOperacaoFinal { get; set; }
        public int? IndicadorDestinatario { get; set; }
        /// <summary>
        /// These two codes are nullable bytes, unlike the int indicators above.
        /// </summary>
        public byte? TipoEnteGovernamental { get; set; }
        public byte? TipoOperacaoGovernamental { get; set; }
        public decimal? ValorBaseCalculoCBSIBS { get; set; }
        public decimal? PercentualRedutor { get; set; }
        public decimal? PercentualCBS { get; set; }
        public decimal? PercentualIBSEstado { get; set; }
        public decimal? PercentualIBSMunicipio { get; set; }
        public decimal? PercentualReducaoAliquotaCBS { get; set; }
        public decimal? PercentualReducaoAliquotaEstado { get; set; }
        public decimal? PercentualReducaoAliquotaMunicipio { get; set; }
        public decimal? AliquotaEfetivaCBS { get; set; }
        public decimal? AliquotaEfetivaEstado { get; set; }
        public decimal? AliquotaEfetivaMunicipio { get; set; }
        public decimal? ValorCBS { get; set; }
        public decimal? ValorIBSEstado { get; set; }
        public decimal? ValorIBSMunicipio { get; set; }
        /// <summary>
        /// Stored next to the state and municipal values, not computed by this type, so keeping it
        /// consistent with them is up to whoever fills the record.
        /// </summary>
        public decimal? ValorIBSTotal { get; set; }
        /// <summary>
        /// Governmental rate and value pairs exist for CBS, state IBS and municipal IBS alike.
        /// </summary>
        public decimal? AliquotaGovernamentalCBS { get; set; }
        public decimal? ValorGovernamentalCBS { get; set; }
        public decimal? AliquotaGovernamentalIBSEstado { get; set; }
        public decimal? ValorGovernamentalIBSEstado { get; set; }
        public decimal? AliquotaGovernamentalIBSMunicipio { get; set; }
        public decimal? ValorGovernamentalIBSMunicipio { get; set; }
    }
}
