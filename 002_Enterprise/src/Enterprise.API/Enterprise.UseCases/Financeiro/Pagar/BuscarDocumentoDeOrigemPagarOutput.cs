/*
 * Result record wrapping a list of DocumentoDeOrigemPagarOutput entries.
 */
using System.Collections.Generic;

using Enterprise.UseCases.Financeiro.Contratos;

namespace Enterprise.UseCases.Financeiro.Pagar;

public record BuscarDocumentoDeOrigemPagarOutput
{
    /// <summary>
    /// No initializer, so this stays null until assigned.
    /// </summary>
    public IList<DocumentoDeOrigemPagarOutput> DocumentoDeOrigemPagar { get; set; }
}
