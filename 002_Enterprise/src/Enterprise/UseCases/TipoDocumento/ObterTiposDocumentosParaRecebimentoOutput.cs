/*
 * Holds the sorted document-type list returned by ObterTiposDocumentosParaRecebimento.
 */
#nullable enable
using Enterprise.UseCases.TipoDocumento.Utils;
namespace Enterprise.UseCases.TipoDocumento;

public record ObterTiposDocumentosParaRecebimentoOutput
{
    public List<TipoDeDocumentoItem> TiposDocumentos
    {
        get;
        set;
    }
}
