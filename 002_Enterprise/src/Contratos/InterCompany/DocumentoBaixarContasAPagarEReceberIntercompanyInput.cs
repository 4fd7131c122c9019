/*
 * One entry of the ContaAReceber or ContaAPagar lists, with a ContaOid, a DocumentoOid and a
 * decimal Valor.
 */
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.InterCompany.Contratos;

public record DocumentoBaixarContasAPagarEReceberIntercompanyInput
{
    public int ContaOid { get; set; }
    public int DocumentoOid { get; set; }
    public decimal Valor { get; set; }
}
