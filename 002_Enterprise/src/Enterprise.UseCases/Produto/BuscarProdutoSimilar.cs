namespace Enterprise.UseCases.Produto
{
    /// <summary>
    ///     Contrato de resposta da funcionalidade de busca do produto similar.
    /// </summary>
    public record BuscarProdutoSimilarOutput
    {
        /// <summary>
        ///     Armazena o código do produto pai.
        /// </summary>
        public string CodigoProduto { get; set; }

        /// <summary>
        ///     Armazena o código do produto similar.
        /// </summary>
        public string CodigoProdutoSimilar { get; set; }

        /// <summary>
        ///     Armazena a descrição do produto.
        /// </summary>
        public string Descricao { get; set; }

        /// <summary>
        ///     Armazena a primeira unidade do produto.
        /// </summary>
        public string PrimeiraUnidade { get; set; }

        /// <summary>
        ///     Armazena o preço do produto.
        /// </summary>
        public decimal Preco { get; set; }
    }
}
