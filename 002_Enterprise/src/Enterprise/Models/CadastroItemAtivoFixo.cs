/*
 * Fixed-asset record with no behaviour. It holds registration data: patrimony code, branch,
 * description, supplier, acquisition date, quantity and value, accounting and managerial plan
 * accounts, five depreciation rates and monetary correction fields. A second block ties the asset
 * to an order line and its CIAP ICMS credit installments. Most first-block fields are nullable,
 * while second-block fields are mostly non-nullable.
 */
using System;

namespace Enterprise.Models
{
    public class CadastroItemAtivoFixo
    {        
        public string CodigoPatrimonio { get; set; }
        public string CodigoFilial { get; set; }
        public string Descricao { get; set; }
        public string IdentificacaoItem { get; set; }
        public string CodigoPatrimonioAnexado { get; set; }
        public string Observacao { get; set; }
        public int? TipoBemOid { get; set; }
        public int? PropriedadeOid { get; set; }
        public int? LocalFisicoOid { get; set; }
        public string NumeroFabricacao { get; set; }
        public string NumeroNotaFiscal { get; set; }
        public int? FornecedorOid { get; set; }
        public string NomeFornecedor { get; set; }
        public DateTime? DataAquisicao { get; set; }
        public decimal? QuantidadeAdquirida { get; set; }
        public decimal? ValorAquisicao { get; set; }
        public DateTime? DataVencimentoSeguro { get; set; }
        public int? PlanoContaContabilOid { get; set; }
        public int? ContaPlanoContaContabilOid { get; set; }
        public int? PlanoContaGerencialOid { get; set; }
        public int? ContaPlanoContaGerencialOid { get; set; }
        /// <summary>
        /// One depreciation rate per currency slot, numbered 1 to 5, each nullable on its own.
        /// </summary>
        public decimal? TaxaDepreciacaoMoeda1 { get; set; }
        public decimal? TaxaDepreciacaoMoeda2 { get; set; }
        public decimal? TaxaDepreciacaoMoeda3 { get; set; }
        public decimal? TaxaDepreciacaoMoeda4 { get; set; }
        public decimal? TaxaDepreciacaoMoeda5 { get; set; }
        public bool? ItemReavaliacao { get; set; }
        public DateTime? DataIncorporacao { get; set; }
        public DateTime? DataInicioDepreciacao { get; set; }
        public bool? CorrecaoMonetaria { get; set; }
        public decimal? ValorCorrecaoMonetariaAno { get; set; }
        public string TipoLancamentoIncorporacao { get; set; }
        public decimal? ValorCorrecaoMonetariaDepreciadaAno { get; set; }
        public int? ContaContabilContraPartidaCorrecaoMonetariaOid { get; set; }
        public int? ContaContabilContraPartidaDepreciacaoOid { get; set; }
        /// <summary>
        /// Unlike its neighbours this account link has no Oid suffix, but it is still a nullable
        /// int.
        /// </summary>
        public int? ContaContabilContraPartidaCorrecaoMonetariaDepreciacao { get; set; }
        public DateTime? DataRealizacaoTotal { get; set; }
        public int? ControlePatrimonio { get; set; }

        /// <summary>
        /// From here on the fields are non-nullable except PatrimonioBaixado, so a missing value
        /// reads as 0, false or a null string.
        /// </summary>
        public int NumeroOrdem { get; set; }
        public string CodigoProduto { get; set; }
        public string Utilizacao { get; set; }
        public int VidaUtil { get; set; }
        public int Sequencial { get; set; }
        public decimal ValorIcms { get; set; }
        public decimal ValorIcmsFrete { get; set; }
        public decimal DiferencialAliquota { get; set; }
        public decimal ValorIcmsSubstituicaoTributaria { get; set; }
        public int NumeroParcelasCiap { get; set; }
        public int UltimaParcelaCiap { get; set; }
        public bool BaixaCiap { get; set; }
        public bool? PatrimonioBaixado { get; set; }
        public decimal ValorFreteItem { get; set; }

        /// <summary>
        /// FlagCriacao is a nullable enum, and the three CIAP account Oids after it are nullable
        /// too.
        /// </summary>
        public CreditoIcmsAtivoPermanenteFlagCriacao? FlagCriacao { get; set; }
        public int? ContaCreditoCiapOid { get; set; }
        public int? ContaDebitoCiapOid { get; set; }
        public int? ContaGerencialCiapOid { get; set; }
    }
}
