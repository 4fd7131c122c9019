/*
 * Record pairing a DocumentoDeOrigem's note totals with its item rows for Newtonsoft.Json output.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Enterprise.UseCases.Financeiro.Contratos;

public record DetalheDeNotaDocumentoDeOrigemOutput {
    /// <summary>
    /// JsonIgnore keeps FilialOid and Tipo out of the serialized JSON while they stay readable in
    /// code.
    /// </summary>
    [JsonIgnore] public int FilialOid { get; set; }
    [JsonIgnore]
    public ClassesMasterEn Tipo { get; set; }
    public int DocumentoDeOrigemOid { get; set; }
    public decimal TotalDaNota { get; set; }
    public decimal DespesasInclusas { get; set; }
    public decimal DescontoGeraisNF { get; set; }
    public decimal TotalDosItens { get; set; }
    /// <summary>
    /// Null until assigned, because the property has no initializer.
    /// </summary>
    public IList<DetalheDeNotaDocumentoDeOrigemDocumentoOutput> DetalhesDeNotas { get; set; }
}
