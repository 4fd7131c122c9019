/*
 * Carries the data to register or update an e-commerce product: platform, code, names and SEO
 * text, brand and category ids, integration flags, catalog status, variation ids and the nested
 * product data. All members are nullable, so a caller may send only some fields, and a missing
 * value stays distinct from false, zero or empty.
 */
using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    public record CadastrarAtualizarProdutoECommerceInput
    {
        public int? OidPlataforma { get; set; }

        public int? Codigo { get; set; }

        public string? Nome { get; set; }

        public string? Referencia { get; set; }

        public string? Descricao { get; set; }

        public string? DescricaoCurta { get; set; }

        public int? IdMarcaECommerce { get; set; }

        /// <summary>
        /// A null list and an empty list are different states, and this type does not remove
        /// duplicate ids.
        /// </summary>
        public List<int>? IdsCategoriasECommerce { get; set; }

        public string? Titulo { get; set; }

        public string? PalavrasChave { get; set; }

        public string? DescricaoMetaTag { get; set; }

        public string? Link { get; set; }

        public string? Modelo { get; set; }

        public string? Informacoes { get; set; }

        public string? Especificacoes { get; set; }

        /// <summary>
        /// Each nullable flag has three states: true, false, or not supplied.
        /// </summary>
        public bool? IntegraComECommerce { get; set; }

        public bool? PossuiVariacao { get; set; }

        public bool? BuscarAtualizacaoIntegrador { get; set; }

        public int? CodigoCatalogo { get; set; }

        public int? OidStatusCatalogo { get; set; }

        public string? MensagemAdicional { get; set; }

        /// <summary>
        /// Nested record with prices, measures and offer dates, which may itself be null.
        /// </summary>
        public CadastrarAtualizarProdutoECommerceDadosInput? DadosProduto { get; set; }

        /// <summary>
        /// Nothing in this type ties these two ids to PossuiVariacao.
        /// </summary>
        public int? IdCaracteristicaVariacaoUm { get; set; }

        public int? IdCaracteristicaVariacaoDois { get; set; }

        public string? LinkVideo { get; set; }
    }
}
