/*
 * Carries the data for registering or updating a variation as a record with settable properties,
 * so instances compare by value. Every value-type property is nullable, so a field the caller
 * leaves out stays null instead of defaulting to zero, false or a minimum date.
 */
using System;

namespace Enterprise.UseCases.ProdutoECommerce.Contratos {
	public record CadastrarAtualizarVariacaoInput {
		public int? OidPlataforma { get; set; }
		public int? CodigoProdutoECommerce { get; set; }
		public string CodigoProduto { get; set; }
		public string Referencia { get; set; }
		public string Nome { get; set; }
		public string ModalidadeFrete { get; set; }
		public decimal? Preco { get; set; }
		public decimal? PrecoLista { get; set; }
		public decimal? PercentualAcrescimoPrecoLista { get; set; }
		public string Unidade { get; set; }
		public bool? EstoqueInfinito { get; set; }
		public bool? Desativado { get; set; }
		public bool? IntegradoSite { get; set; }
		public decimal? Altura { get; set; }
		public decimal? Largura { get; set; }
		public decimal? Comprimento { get; set; }
		public decimal? PesoKg { get; set; }
		public decimal? PesoCubico { get; set; }
		/// <summary>
		/// These Real-suffixed dimensions and weight are kept separately from the ones above, and
		/// each may be set or left null on its own.
		/// </summary>
		public decimal? AlturaReal { get; set; }
		public decimal? LarguraReal { get; set; }
		public decimal? ComprimentoReal { get; set; }
		public decimal? PesoRealKg { get; set; }
		public DateTime? OfertaInicio { get; set; }
		public DateTime? OfertaFim { get; set; }
		public int? CodigoCatalogo { get; set; }
		public int? OidStatusCatalogo { get; set; }
		public string Variacao1 { get; set; }
		public string Variacao2 { get; set; }
	}
}
