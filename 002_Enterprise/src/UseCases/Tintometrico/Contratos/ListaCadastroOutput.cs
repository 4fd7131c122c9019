/*
 * Wraps a list of registration items as one output.
 */
namespace Enterprise.UseCases.Tintometrico.Contratos;

public record ListaCadastroOutput {
    public List<ListaCadastroOutputItem> ListaCadastro {get; set;}
}
