/*
 * Result record carrying the list of document-type items returned by the
 * ObterTiposDocumentosAPrazo lookup.
 */
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.TipoDocumento.Utils;

namespace Enterprise.UseCases.TipoDocumento
{
  public record ObterTiposDocumentosAPrazoOutput
  {
    public List<TipoDeDocumentoItem> TiposDocumentos { get; set; }
  }
}
