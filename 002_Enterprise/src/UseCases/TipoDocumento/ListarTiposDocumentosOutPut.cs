/*
 * Response shape of the listing use case: the merged, name-sorted document types.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Claims;

namespace Enterprise.UseCases.TipoDocumento
{
    public record ListarTiposDocumentosOutPut
    {
        public List<TipoDocumentoOutPut> TiposDocumentos { get; set; }
    }
}
