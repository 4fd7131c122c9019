/*
 * Holds the PF/PJ category listing; each item pairs an id with a name.
 */
namespace Enterprise.UseCases.Categoria;

public record ObterCategoriasPorTipoPessoaOutput
{
    public List<CategoriaOutput> Categorias {get; set;}
}

public record CategoriaOutput
{
    public int Oid {get; set;}
    public string Descricao {get; set;}
}
