/*
 * Input and output records for the multi-branch integration listing: the input carries alternative
 * filters, and each output item pairs a branch with its integrating branch.
 */
namespace Enterprise.UseCases.Filial;
public record ListarFiliaisIntegradasEstoqueMultiInput
{
    /// <summary>
    /// When non-empty, this takes precedence over every other filter.
    /// </summary>
    public int[] FilialOid { get; set; }
    public string[] FilialCodigo { get; set; }
    public int UsuarioOid { get; set; }
    public int EmpresaOid { get; set; }
}

public record ListarFiliaisIntegradasEstoqueMultiOutput
{
    public List<FilialIntegradaEstoqueMultiOutPut> Filiais { get; set; }
}

public record FilialIntegradaEstoqueMultiOutPut
{
    public string Codigo { get; set; }
    public string Nome { get; set; }
    public int Oid { get; set; }
    public int OidFilialIntegradora { get; set; }
    public string CodigoFilialIntegradora { get; set; }
    public string NomeFilialIntegradora { get; set; }
}
