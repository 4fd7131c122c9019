/*
 * One registration row in a list output; Capacidade and ExigeFundoLoc are nullable, so absent
 * values stay null.
 */
namespace Enterprise.UseCases.Tintometrico.Contratos;

public record ListaCadastroOutputItem {
    public string CodigoExterno {get; set;}
    public string DescricaoNome {get; set;}
    public int SistemaTintometrico {get; set;}
    public double? Capacidade {get; set;}
    public string TipoComponente {get; set;}
    public string TipoRegistro {get; set;}
    public int? ExigeFundoLoc {get; set;}
}
