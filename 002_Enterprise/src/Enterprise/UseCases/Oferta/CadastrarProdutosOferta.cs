/*
 * Two records carry the data for putting a product into an offer: the input holds a product code
 * with offer, discount and wholesale prices and quantities, and the output returns a Promocao with
 * its ProdutoPromocao list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Enterprise.Models;


namespace Enterprise.UseCases.Oferta
{
    public record CadastrarProdutosOfertaInput
    {
        /// <summary>
        /// System.Text.Json skips these ids in both directions, so a request body cannot fill them
        /// and the caller must set them after deserializing.
        /// </summary>
        [JsonIgnore]
        public int OidUsuario { get; set; }
        [JsonIgnore]
        public int OidFilialUsuario { get; set; }
        [JsonIgnore]
        public int OidOferta { get; set; }
        public string CodigoProduto { get; set; }
        public decimal PrecoOferta { get; set; }
        public decimal QuantidadeOfertada { get; set; }
        public bool PermiteDesconto { get; set; }
        public decimal PercentualDesconto { get; set; }
        public decimal QuantidadeAtacado { get; set; }
        public decimal PrecoAtacado { get; set; }
        public decimal PercentualDescontoAtacado { get; set; }
    }

    public record CadastrarProdutosOfertaOutput
    {
        public Promocao Promocao { get; set; }
        public List<ProdutoPromocao> ProdutosPromocao { get; set; }
    }
}
