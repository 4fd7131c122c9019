/*
 * Output record for one favorite entry, filled field by field from a RelatoriosFavoritos row in
 * ListarRelatoriosFavoritos.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.RelatoriosFavoritos.Contratos;
public record ListarRelatoriosFavoritadosOutput
{
    public int Id { get; set; }
    public string CodigoRelatorio { get; set; }
    public int OidUsuario { get; set; }
    public DateTime DataCriacao { get; set; }
}
