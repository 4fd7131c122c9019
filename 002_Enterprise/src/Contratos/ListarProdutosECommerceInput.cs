using System;

namespace Enterprise.UseCases.ProdutoECommerce.Contratos
{
    /// <summary>
    /// Listar Produtos eCommerce com filtros
    /// </summary>
    public record ListarProdutosECommerceInput
    {
        /// <summary>
        /// OID da plataforma de eCommerce
        /// </summary>
        public int? OidPlataforma { get; set; }

        /// <summary>
        /// Id do produto de eCommerce
        /// </summary>
        public int? IdProdutoIntegrador { get; set; }

        /// <summary>
        /// Id do produto de eCommerce no Enterprise
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// Código do produto do Erp do Enterprise
        /// </summary>
        public string? CodigoProdutoErp { get; set; }

        /// <summary>
        /// Referência do produto de eCommerce
        /// </summary>
        public string? Referencia { get; set; }

        /// <summary>
        /// Data de atualixação do produto de eCommerce
        /// </summary>
        public DateTime? DataAtualizacao { get; set; }

        /// <summary>
        /// Se informado true traz apenas os produtos de eCommerce que houveram atualização pelo
        /// Integrador
        /// </summary>
        public bool? BuscarAtualizacaoIntegrador { get; set; }

        /// <summary>
        /// Se informado true traz apenas os produtos integrado para o site <br />
        /// Se informado false traz apenas os produtos pendentes de integração
        /// </summary>
        public bool? IntegradoSite { get; set; }

        /// <summary>
        /// Considerar os produtos de eCommerce que estão desativados no Integrador?
        /// </summary>
        public bool? ConsiderarDesativados { get; set; }

        /// <summary>
        /// Se informado trás produtos de eCommerce que possuem variação
        /// </summary>
        public bool? PossuiVariacao { get; set; }

        /// <summary>
        /// Tamanho da página dos dados paginados
        /// </summary>
        public int TamanhoPagina { get; set; }

        /// <summary>
        /// Número da página dos dados paginados
        /// </summary>
        public int NumeroPagina { get; set; }

        /// <summary>
        /// Se informado trás produtos de eCommerce que tem o status da categoria
        /// </summary>
        public int? OidStatusCatalogo { get; set; }

        /// <summary>
        /// Se informado trás produtos de eCommerce que tem o codigo da categoria
        /// </summary>
        public int? CodigoCatalogo { get; set; }
    }
}
