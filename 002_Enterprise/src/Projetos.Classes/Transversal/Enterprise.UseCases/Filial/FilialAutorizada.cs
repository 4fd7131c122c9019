/*
 * Output record for one branch: code, name, CNPJ, the owning company's code and OID, its own OID
 * and a default flag.
 */
namespace Enterprise.UseCases.Filial;
public record FilialAutorizadaOutput
{
    public string Codigo { get; set; }
    public string Nome { get; set; }
    public string CodigoEmpresa { get; set; }
    public string Cnpj { get; set; }
    public int EmpresaOid { get; set; }
    public int Oid { get; set; }
    public bool Padrao { get; set; }
}
