/*
 * Flat copy of an inter-company scheduling entry after its response is recorded, filled field by
 * field from the updated model.
 */
namespace Enterprise.UseCases.InterCompany;

public record AtualizarRetornoRequisicaoInterCompanyOutput
{
    public Guid Uid
    {
        get; set;
    }
    public int OidUsuario
    {
        get; set;
    }
    public DateTime CriadoEM
    {
        get; set;
    }
    /// <summary>
    /// Nullable in the model, but the update use case sets it before building this output.
    /// </summary>
    public DateTime? ProcessadoEM
    {
        get; set;
    }
    public string Requisicao
    {
        get; set;
    }
    public string PayloadRequisicao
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
