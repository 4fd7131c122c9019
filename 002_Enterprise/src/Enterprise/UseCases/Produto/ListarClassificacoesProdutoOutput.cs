/*
 * Result shapes for the classification listing: a wrapper holding the list, and one record per
 * classification with its trimmed code and name.
 */
namespace Enterprise.UseCases.Produto
{
    public record ListarClassificacoesProdutoOutput
    {
        public List<ClassificacaoProdutoOutput> Classificacoes { get; set; }
    }

    public record ClassificacaoProdutoOutput
    {
        public int Id { get; set; }

        public string Codigo { get; set; }

        public string Nome { get; set; }

        public bool? EhAnalitico { get; set; }
    }
}
