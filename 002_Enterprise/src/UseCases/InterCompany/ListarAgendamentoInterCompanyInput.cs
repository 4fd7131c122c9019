namespace Enterprise.UseCases.InterCompany;

/// <summary>
/// Filtros da listagem de agendamentos InterCompany (POST InterCompany/Agendamento/listar). Filtros vazios não restringem.
/// </summary>
public record ListarAgendamentoInterCompanyInput
{
    public Guid? Uid { get; set; }
    public AgendamentoIntercompanyStatus? Status { get; set; }
    public DateTime? CriadoEmInicial { get; set; }
    public DateTime? CriadoEmFinal { get; set; }
    public int? NumeroPagina { get; set; }
    public int? TamanhoPagina { get; set; }
}
