/*
 * Holds, as one abstract record, the per-item tax fields: two item identifiers, a selective-tax
 * group, a shared CBS/IBS base with separate state, municipal and CBS sub-groups, and optional
 * regular, monophasic and referenced-document groups. The record has no logic of its own, so every
 * rate, deferral and amount is stored exactly as a caller sets it and nothing is computed or
 * checked here.
 */
namespace Enterprise.UseCases.Tributacao
{
    /// <summary>
    /// Being an abstract record, it can only be used through derived types, which get value-based
    /// equality over all these properties; the public setters keep instances mutable, so two items
    /// can compare equal at one moment and unequal after a later assignment.
    /// </summary>
    public abstract record CamposDadosItemTributos
    {
        // Identificação
        public int NumeroDeOrdem { get; set; }
        public int NumeroItem { get; set; }

        // 🔹 IMPOSTO SELETIVO
        public string? CSTImpostoSeletivo { get; set; }
        public string? CodigoClassificacaoTributariaImpostoSeletivo { get; set; }
        public decimal? ValorBaseCalculoImpostoSeletivo { get; set; }
        public decimal? PercentualImpostoSeletivo { get; set; }
        public decimal? ValorImpostoSeletivo { get; set; }

        // 🔹 CBS/IBS
        public string? CSTCBSIBS { get; set; }
        public string? CodigoClassificacaoTributariaCBSIBS { get; set; }
        public decimal? ValorBaseCalculoCBSIBS { get; set; }

        // IBS - Estado
        public decimal? PercentualIBSEstado { get; set; }
        public decimal? PercentualDiferimentoEstado { get; set; }
        public decimal? ValorDiferimentoEstado { get; set; }
        public decimal? PercentualReducaoAliquotaEstado { get; set; }
        public decimal? AliquotaEfetivaEstado { get; set; }
        public decimal? ValorIBSEstado { get; set; }

        // IBS - Município
        public decimal? PercentualIBSMunicipio { get; set; }
        public decimal? PercentualDiferimentoMunicipio { get; set; }
        public decimal? ValorDiferimentoMunicipio { get; set; }
        public decimal? PercentualReducaoAliquotaMunicipio { get; set; }
        public decimal? AliquotaEfetivaMunicipio { get; set; }
        public decimal? ValorIBSMunicipio { get; set; }

        // CBS
        public decimal? PercentualCBS { get; set; }
        public decimal? PercentualDiferimentoCBS { get; set; }
        public decimal? ValorDiferimentoCBS { get; set; }
        public decimal? PercentualReducaoAliquotaCBS { get; set; }
        public decimal? AliquotaEfetivaCBS { get; set; }
        public decimal? ValorCBS { get; set; }

        // 🔹 GRUPO REGULAR (opcional)
        public string? CSTRegular { get; set; }
        public string? CodigoClassificacaoTributariaRegular { get; set; }
        public decimal? AliquotaEfetivaRegularIBSEstado { get; set; }
        public decimal? ValorTributoRegularIBSEstado { get; set; }
        public decimal? AliquotaEfetivaRegularIBSMunicipio { get; set; }
        public decimal? ValorTributoRegularIBSMunicipio { get; set; }
        public decimal? AliquotaEfetivaRegularCBS { get; set; }
        public decimal? ValorTributoRegularCBS { get; set; }

        // 🔹 MONOFÁSICA (opcional)
        public decimal? QuantidadeTributadaMonofasica { get; set; }
        public decimal? AliquotaAdRemIBS { get; set; }
        public decimal? AliquotaAdRemCBS { get; set; }

        public decimal? ValorIBSMonofasico { get; set; }
        public decimal? ValorCBSMonofasico { get; set; }
        public decimal? PercentualDiferimentoIBSMonofasico { get; set; }
        public decimal? ValorIBSMonofasicoDiferido { get; set; }
        public decimal? PercentualDiferimentoCBSMonofasico { get; set; }
        public decimal? ValorCBSMonofasicoDiferido { get; set; }

        public decimal? ValorTotalIBSMonofasicoItem { get; set; }
        public decimal? ValorTotalCBSMonofasicoItem { get; set; }

        public decimal? ValorItem { get; set; }

        // 🔹 REFERENCIADO (opcional)
        public string? ChaveAcessoDFeReferenciado { get; set; }
        public int? NumeroItemReferenciado { get; set; }
    }
}
