/*
 * Data class with per-item NF-e data for one NumeroDeOrdem and NumeroItem. It holds product, NCM,
 * CFOP and CST codes, quantities, the ANP fields and the GLP/GNN/GNI percentages. It also holds
 * the product, freight, insurance and discount values and the PIS, COFINS, ICMS, FCP, ST and IPI
 * amounts.
 */
namespace Enterprise.Models
{
    public class DadosItemNFe
    {
        public int NumeroDeOrdem { get; set; }
        public int NumeroItem { get; set; }
        public string CodigoProduto { get; set; }
        public string CodigoNCM { get; set; }
        public string CFOP { get; set; }
        /// <summary>
        /// CST is held as int.
        /// </summary>
        public int CST { get; set; }
        public decimal QuantidadeTributada { get; set; }
        /// <summary>
        /// CodigoANP is a decimal, not a string, so it keeps no leading zeros.
        /// </summary>
        public decimal CodigoANP { get; set; }
        public string DescricaoANP { get; set; }
        public string UFConsumidor { get; set; }
        public decimal PercentualGLP { get; set; }
        public decimal PercentualGNN { get; set; }
        public decimal PercentualGNI { get; set; }
        public decimal ValorPartida { get; set; }
        public decimal QuantidadeBCMonoRet { get; set; }
        public decimal PercentualADRemIcmsRET { get; set; }
        public decimal ValorICMSMonoRET { get; set; }
        /// <summary>
        /// From here on most money fields are nullable, while the PIS and COFINS base and rate
        /// fields are not, so readers of these amounts must allow for null.
        /// </summary>
        public decimal? ValorProduto { get; set; }
        public decimal? ValorFrete { get; set; }
        public decimal? ValorSeguro { get; set; }
        public decimal? ValorOutrasDespesas { get; set; }
        public decimal? ValorImpostoImportacao { get; set; }
        public decimal? ValorDesconto { get; set; }
        public decimal ValorBaseCalculoPIS { get; set; }
        public decimal AliquotaPIS { get; set; }
        public decimal? ValorPIS { get; set; }
        public decimal ValorBaseCalculoCOFINS { get; set; }
        public decimal AliquotaCOFINS { get; set; }
        public decimal? ValorCOFINS { get; set; }
        public decimal? ValorICMS { get; set; }
        public decimal? ValorICMSEstadoDestino { get; set; }
        public decimal? ValorFundoCombatePobreza { get; set; }
        public decimal? ValorFundoCombatePobrezaEstadoDestino { get; set; }
        public decimal? ValorICMSDesonaracao { get; set; }
        /// <summary>
        /// Nullable bool, so it has three states: true, false or no value.
        /// </summary>
        public bool? IndicacaoDeducaoDesoneracao { get; set; }
        public decimal? ValorICMSSubstituicaoTributaria { get; set; }
        public decimal? ValorICMSMonofasicoRetencao { get; set; }
        public decimal? ValorFCPRetidoPorSubstituicaoTributaria { get; set; }
        public decimal? ValorIPI { get; set; }
        public decimal? ValorIPIDevolucao { get; set; }
    }
}
