/*
 * Event author kinds with gaps, where 4, 7 and 8 are unnamed; the missing-XML-comment warning 1591
 * is silenced.
 */
#pragma warning disable 1591
namespace Enterprise
{
    public enum TipoAutorEvento
    {
        EmpresaEmitente = 1,
        EmpresaDestinataria = 2,
        Empresa = 3,
        Fisco = 5,
        RFB = 6,
        OutrosOrgaos = 9
    }
}
