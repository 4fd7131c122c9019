namespace Enterprise.UseCases.Produto.Contratos
{
    /// <summary>
    /// Imagem (ou vídeo) de um produto (tabela de imagens do produto).
    /// </summary>
    public record ImagemProdutoOutput
    {
        public int ID { get; set; }

        public string? CodigoProduto { get; set; }

        /// <summary>
        /// Nome da imagem.
        /// </summary>
        public string? Nome { get; set; }

        /// <summary>
        /// Caminho (ou URL) da imagem.
        /// </summary>
        public string? CaminhoImagem { get; set; }

        public int? Ordem { get; set; }

        /// <summary>
        /// Indica que o registro é um vídeo.
        /// </summary>
        public bool Video { get; set; }
    }
}
