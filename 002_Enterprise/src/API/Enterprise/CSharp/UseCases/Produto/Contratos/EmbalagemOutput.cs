namespace Enterprise.UseCases.Produto.Contratos
{
    /// <summary>
    /// Embalagem (volume/código de barras) de um produto.
    /// </summary>
    public record EmbalagemOutput
    {
        public string CodigoDeBarras { get; set; }
        public string CodigoProduto { get; set; }
        public decimal Quantidade { get; set; }
    }
}
