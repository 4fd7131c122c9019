/*
 * Holds the documentos de origem list returned by a successful BuscarDocumentoDeOrigemReceber
 * search.
 */
using Enterprise.UseCases.Financeiro.Contratos;

namespace Enterprise.UseCases.Financeiro.Receber;

public record BuscarDocumentoDeOrigemReceberOutput
{
    public IList<DocumentoDeOrigemReceberOutput> DocumentoDeOrigemReceber { get; set; }
}
