/*
 * Extra product data for one CodigoProduto: blocking flags, fiscal and CEST codes, tintometric
 * codes, preferred branches and units, ad rem and GLP/GNI/GNN percentages, weight, a fourth unit
 * with its factor, and sales minimums. Most flags are nullable bool, so a row can leave them
 * unset, which is distinct from false.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ProdutoComplemento
    {
        public bool? BloquearEncomenda { get; set; }
        public bool? BloqueiaCadastroECommerce { get; set; }
        public bool? BloqueiaDevolucao { get; set; }
        /// <summary>
        /// Unlike the other blocking flags, this one is a plain bool, so it defaults to false.
        /// </summary>
        public bool BoqueiaCodigoBarrasCaixa { get; set; }
        public decimal CodigoANP { get; set; }
        public string CodigoBeneficioFiscal { get; set; }
        public string CodigoCEST { get; set; }
        public int? CodigoColecaoTintometrico { get; set; }
        public int? CodigoComponenteTintometrico { get; set; }
        public int? CodigoEmbalagemTintometrico { get; set; }
        public string CodigoFilialRetiradaPreferencial { get; set; }
        public string CodigoProduto { get; set; }
        public string CodigoProdutoNoFabricante { get; set; }
        public string DescricaoLonga { get; set; }
        /// <summary>
        /// The type here is DigitacaoQuantidadeItensCaixa, not a flag.
        /// </summary>
        public DigitacaoQuantidadeItensCaixa DigitarQuantidadeItensNoCaixa { get; set; }
        public bool? ExportaSite { get; set; }
        public decimal FatorConversao4 { get; set; }
        public int MetodoCalculoFrete { get; set; }
        public int? OidFilialRetiraDefault { get; set; }
        public int? OidSistemaTintometrico { get; set; }
        public string Origem { get; set; }
        public decimal PercentualAdRemCBS { get; set; }
        public decimal PercentualAdRemIBS { get; set; }
        public decimal PercentualADRemIcms { get; set; }
        public decimal PercentualGLP { get; set; }
        public decimal PercentualGNI { get; set; }
        public decimal PercentualGNN { get; set; }
        public decimal? PesoBruto { get; set; }
        public decimal Pontuacao { get; set; }
        public decimal QuantidadeMinimaAmostra { get; set; }
        public string TipoComponenteTintometrico { get; set; }
        public string TipoEntrega { get; set; }
        public string Unidade4 { get; set; }
        public string UnidadePreferencialCompra { get; set; }
        public bool? UtilizaUnidadeComercialTributavel { get; set; }
        public decimal ValorPartida { get; set; }
        public decimal? VendaMinima { get; set; }
    }
}
