/*
 * Registration data for one item: external code, description, optional capacity and flag.
 */
namespace Enterprise.UseCases.Tintometrico.Contratos;

public record DadosCadastro{
    public string CodigoExterno {get; set;}
    public string Descricao {get; set;}
    public double? Capacidade {get; set;}
    public int? ExigeFundoLoc {get; set;}
}
