namespace Enterprise.UseCases.Produto.Contratos
{
    /// <summary>
    /// Filtros da listagem paginada de produtos inventariados pelo coletor (GET /api/Produtos/listarProdutosInventariados).
    /// </summary>
    public record ListarProdutosInventariadosInput
    {
        public string CodigoFilial { get; set; }
        public string CodigoProduto { get; set; }
        public string Lote { get; set; }
        public FiltroContados FiltroContados { get; set; }
        public int? TamanhoPagina { get; set; }
        public int? NumeroPagina { get; set; }
    }
}
