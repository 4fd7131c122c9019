namespace Enterprise.UseCases.Filial;

/// <summary>
/// Carries both the readable codes and the numeric identifiers of a branch and of its owning
/// company.
/// </summary>
public record FilialOutput
{
    public string Codigo { get; set; } //Codigo identificador da filial
    public string Nome { get; set; } //Nomde da filial
    public string CodigoEmpresa { get; set; } //Codigo da empresa proprietária da filial
    public string Cnpj { get; set; } //CNPJ da filial
    public int EmpresaOid { get; set; } // Identificador da empresa proprietária da filial
    public int Oid { get; set; } //Identificador da filial
}
