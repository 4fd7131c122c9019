/*
 * Carries a product's e-commerce data out of the use case as a plain record with settable
 * properties and no logic. It holds identifiers, texts, freight and real measures, prices,
 * variation data, and nested category, brand, department and platform objects.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    /// <summary>
    /// As a record it gets value equality over every property, but Categorias, Variacoes and the
    /// nested class objects are compared by reference, so two outputs with equal list contents in
    /// separate list instances are not equal.
    /// </summary>
    public record ProdutoECommerceOutput
    {
        public int Codigo { get; set; }
        public string Referencia { get; set; }
        public int Id { get; set; }
        public string Nome { get; set; }
        public int IdSkuECommerce { get; set; }
        public string CodigoProdutoErp { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string DescricaoCurta { get; set; }
        public string DescricaoMetaTag { get; set; }
        public string PalavrasChave { get; set; }
        public string Link { get; set; }
        public bool Desativado { get; set; }
        public bool IntegradoSite { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns it; the same holds for
        /// Variacoes.
        /// </summary>
        public IList<CategoriaECommerceOutput> Categorias { get; set; }
        public SubCategoriaECommerceOutput SubCategoria { get; set; }
        public MarcaECommerceOutput Marca { get; set; }
        public DepartamentoECommerceOutput Departamento { get; set; }
        public string Modelo { get; set; }
        /// <summary>
        /// The freight measures and the real measures below are independent values, and
        /// PesoCubicoParaFrete is stored as given rather than computed here.
        /// </summary>
        public decimal PesoParaFreteKg { get; set; }
        public decimal ComprimentoParaFreteCm { get; set; }
        public decimal LarguraParaFreteCm { get; set; }
        public decimal AlturaParaFreteCm { get; set; }
        public decimal PesoRealKg { get; set; }
        public decimal PesoCubicoParaFrete { get; set; }
        public decimal ComprimentoRealCm { get; set; }
        public decimal LarguraRealCm { get; set; }
        public decimal AlturaRealCm { get; set; }
        public string Ean { get; set; }
        public string? ModalidadeFrete { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal VendaMinima { get; set; }
        public PlataformaECommerceOutput PlataformaECommerce { get; set; }
        public DateTime DataHoraConsulta { get; set; }
        public bool PossuiVariacao { get; set; }
        public string? TipoVariacao { get; set; }
        public List<VariacaoProdutoCommerceOutput> Variacoes { get; set; }
        /// <summary>
        /// Each variation characteristic appears both as a nullable id and as an object, and
        /// nothing here keeps the two in agreement.
        /// </summary>
        public int? IdCaracteristicaVariacaoUm { get; set; }
        public CaracteristicaECommerceOutput CaracteristicaVariacaoUm { get; set; }
        public int? IdCaracteristicaVariacaoDois { get; set; }
        public CaracteristicaECommerceOutput CaracteristicaVariacaoDois { get; set; }
        public int? CodigoCatalogo { get; set; }
        public int? OidStatusCatalogo { get; set; }
        public DateTime DataAtualizacaoCadastro { get; set; }
        public string MensagemAdicional { get; set; }
    }
}
