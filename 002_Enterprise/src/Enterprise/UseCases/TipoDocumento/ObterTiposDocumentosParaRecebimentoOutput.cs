#nullable enable
namespace Enterprise.UseCases.TipoDocumento;

public record ObterTiposDocumentosParaRecebimentoOutput
{
    public List<TipoDeDocumentoItem> TiposDocumentos
    {
        get;
        set;
    }
}
