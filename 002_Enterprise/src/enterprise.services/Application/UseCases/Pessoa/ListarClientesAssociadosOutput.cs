/*
 * One row of the associated-client listing; its property names match the column aliases selected
 * by _MontarSelect.
 */
namespace Enterprise.UseCases.Pessoa;

public record ListarClientesAssociadosOutput
{
    public int Oid { get; set; }
    public string Nome { get; set; }
    public string RazaoSocial { get; set; }
    public string CpfCnpj { get; set; }
    public string InscricaoEstadual { get; set; }
}
