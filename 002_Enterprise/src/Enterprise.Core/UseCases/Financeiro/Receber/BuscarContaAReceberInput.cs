/*
 * Search filters: a single Oid, plus an Oids list kept out of JSON.
 */
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Financeiro.Receber;

public record BuscarContaAReceberInput
{
    public int? Oid { get; set; }
    [JsonIgnore]
    public IList<int> Oids { get; set; }
}
