/*
 * Wraps the category list returned by ObterCategoriasPorTipo.
 */
namespace Enterprise.UseCases.Categoria;

public record ObterCategoriasPorTipoOutput
{
    public List<CategoriaPorTipoOutput> Categorias {get; set;}
}
