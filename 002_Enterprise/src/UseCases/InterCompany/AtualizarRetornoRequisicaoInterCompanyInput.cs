/*
 * Identifies a scheduling entry by Uid and carries its new response text and status.
 */
namespace Enterprise.UseCases.InterCompany;

public record AtualizarRetornoRequisicaoInterCompanyInput
{
    public Guid Uid
    {
        get; set;
    }
    public string RetornoRequisicao
    {
        get; set;
    }
    public AgendamentoIntercompanyStatus Status
    {
        get; set;
    }
}
