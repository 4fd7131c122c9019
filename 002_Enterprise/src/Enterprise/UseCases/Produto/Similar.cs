namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Data for a similar product: code, description, first unit and numeric price.
    /// </summary>
    public record Similar
    {
        public string CodigoProdutoSimilar { get; set; }
        public string Descricao { get; set; }
        public string PrimeiraUnidade { get; set; }
        public decimal Preco { get; set; }
    }
}
