/*
 * Holds one category row (id, name and parent id) for the listing by type.
 */
namespace Enterprise.UseCases.Categoria;

public record CategoriaPorTipoOutput
{
    public int Oid {get; set;}
    public string Nome {get; set;}
    public int CategoriaPaiOid {get; set;}
}
