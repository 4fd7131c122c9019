/*
 * Holds an e-commerce product's prices, unit, declared and real dimensions and weights, and an
 * offer window. Every property is nullable and settable, so any value may be left out.
 */
using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    /// <summary>
    /// As a record, two instances are equal when all their property values are equal.
    /// </summary>
    public record CadastrarAtualizarProdutoECommerceDadosInput
    {
        public string? CodigoProduto { get; set; }

        public decimal? Preco { get; set; }

        public decimal? PrecoLista { get; set; }

        public decimal? PercentualAcrescimoPrecoLista { get; set; }

        public string? Unidade { get; set; }

        public decimal? Altura { get; set; }

        public decimal? Largura { get; set; }

        public decimal? Comprimento { get; set; }

        public decimal? PesoKg { get; set; }

        public decimal? PesoCubico { get; set; }

        /// <summary>
        /// The Real-suffixed measures are kept apart from the declared ones, and this type does not
        /// relate the two sets.
        /// </summary>
        public decimal? AlturaReal { get; set; }

        public decimal? LarguraReal { get; set; }

        public decimal? ComprimentoReal { get; set; }

        public decimal? PesoRealKg { get; set; }

        public DateTime? OfertaInicio { get; set; }

        public DateTime? OfertaFim { get; set; }
    }
}
