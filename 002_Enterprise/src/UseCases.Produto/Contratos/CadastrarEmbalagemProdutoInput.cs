using Newtonsoft.Json;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Contrato de entrada de CadastrarEmbalagem
    /// </summary>
    public record CadastrarEmbalagemProdutoInput
    {
        /// <summary>
        /// Retorna o código do produto.
        /// Campo obrigatório. Não pode ser alterado.
        /// Tamanho máximo 30.
        /// </summary>
        [JsonIgnore]
        public string CodigoProduto { get; set; }

        /// <summary>
        /// Retorna a descrição da embalagem.
        /// Campo opcional.
        /// Tamanho máximo 50.
        /// </summary>
        public string Descricao { get; set; }

        /// <summary>
        /// Retorna o código de barras.
        /// Campo obrigatório.
        /// Tamanho máximo 30.
        /// </summary>
        public string CodigoBarras { get; set; }

        /// <summary>
        /// Retorna a quantidade.
        /// Campo obrigatório.
        /// </summary>
        public decimal Quantidade { get; set; }

        /// <summary>
        /// Retorna o oid do usuário.
        /// Campo obrigatório.
        /// </summary>
        [JsonIgnore]
        public int OidUsuario { get; set; }
    }
}
