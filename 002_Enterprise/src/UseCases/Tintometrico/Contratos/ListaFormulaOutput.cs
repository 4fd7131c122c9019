/*
 * Wraps the formula items that ObterFormulasQualyvinil returns on success.
 */
namespace Enterprise.UseCases.Tintometrico.Contratos;

public record ListaFormulaOutput {
    public List<ListaFormulaOutputItem> ListaFormula {get; set;}
}
