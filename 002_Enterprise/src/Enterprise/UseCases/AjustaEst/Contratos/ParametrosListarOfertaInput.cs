/*
 * Filter input for ObterMovimentoProdutoEmOferta; when a ListarTodos flag is true, its matching
 * string is ignored.
 */
namespace Enterprise.UseCases.AjustaEst.Contratos;

public class ParametrosListarOfertaInput
{
    public string CodigoFilial { get; set; }
    public string ListaProdutos { get; set; }
    public bool ListarTodasFiliais { get; set; }
    public bool ListarTodosProdutos { get; set; }
}
