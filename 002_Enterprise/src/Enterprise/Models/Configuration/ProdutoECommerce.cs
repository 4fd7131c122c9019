/*
 * Data holder with no logic for a catalogue entry. It holds texts, links and flags, plus related
 * objects (DepartamentoECommerce, MarcaECommerce, PlataformaECommerce, SkuProdutoECommerce,
 * SubCategoriaECommerce and two CaracteristicaECommerce), each stored beside an integer key. Some
 * keys are nullable and some are not, which decides whether an unset relation reads as null or as
 * zero.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ProdutoECommerce
    {
        public bool BuscarAtualizacaoIntegrador { get; set; }
        /// <summary>
        /// Both variation characteristics pair with the nullable IdCaracteristicaVariacaoUm/Dois
        /// keys, so either can be left null.
        /// </summary>
        public CaracteristicaECommerce CaracteristicaVariacaoDois { get; set; }
        public CaracteristicaECommerce CaracteristicaVariacaoUm { get; set; }
        public List<ProdutoCategoriaECommerce> CategoriasProdutoECommerce { get; set; }
        public int? Codigo { get; set; }
        public string CodigoAlternativo { get; set; }
        public int? CodigoCatalogo { get; set; }
        public DateTime? DataAtualizacaoCadastro { get; set; }
        public DepartamentoECommerce DepartamentoECommerce { get; set; }
        /// <summary>
        /// This key is non-nullable, so a missing department reads as 0, unlike the nullable
        /// MarcaECommerceId.
        /// </summary>
        public int DepartamentoECommerceId { get; set; }
        /// <summary>
        /// Nullable bool: null, false and true are three distinct states, so test with == true
        /// rather than treating null as false.
        /// </summary>
        public bool? Desativado { get; set; }
        public string Descricao { get; set; }
        public string DescricaoCurta { get; set; }
        public string DescricaoMetaTag { get; set; }
        public string Especificacoes { get; set; }
        public int Id { get; set; }
        public int? IdCaracteristicaVariacaoDois { get; set; }
        public int? IdCaracteristicaVariacaoUm { get; set; }
        public string Informacoes { get; set; }
        public bool? IntegradoSite { get; set; }
        public string Link { get; set; }
        public string LinkVideo { get; set; }
        public MarcaECommerce MarcaECommerce { get; set; }
        public int? MarcaECommerceId { get; set; }
        public string MensagemAdicional { get; set; }
        public string Modelo { get; set; }
        public string Nome { get; set; }
        public int? OidStatusCatalogo { get; set; }
        public string PalavrasChave { get; set; }
        public PlataformaECommerce PlataformaECommerce { get; set; }
        public int? PlataformaECommerceOid { get; set; }
        public bool PossuiVariacao { get; set; }
        public int ProdutoVinculadoId { get; set; }
        public string Referencia { get; set; }
        public SkuProdutoECommerce SkuProdutoECommerce { get; set; }
        public int SkuProdutoECommerceId { get; set; }
        public SubCategoriaECommerce SubCategoriaECommerce { get; set; }
        public int SubCategoriaECommerceId { get; set; }
        public string Titulo { get; set; }
    }
}
