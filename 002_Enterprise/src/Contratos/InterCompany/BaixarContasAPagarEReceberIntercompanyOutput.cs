/*
 * Mutable record that returns an Oid and a Nome for each of two sides, Receber and Pagar, of one
 * operation.
 */
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.InterCompany.Contratos;

public record BaixarContasAPagarEReceberIntercompanyOutput
{
    public int AtoFinanceiroReceberOid { get; set; }
    public string AtoFinanceiroReceberNome { get; set; }

    public int AtoFinanceiroPagarOid { get; set; }
    public string AtoFinanceiroPagarNome { get; set; }
}
